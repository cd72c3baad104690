/*
 * Stand-in for the Ot2020 optical-touch device itself: one simulated device whose state
 * (components, camera settings, data partitions, swap memory, polling and reporting) every
 * front end in stubs/ reads and changes. It is built as its own shared library, so the Ot2020
 * API stand-in (libOt2020.so) and the Windows HID host stand-in see one and the same device in
 * a process. Every answer is computed from this state and the call's input.
 */
#ifndef OT2020_STUB_DEVICE_H
#define OT2020_STUB_DEVICE_H

#include <stdint.h>

/* Status codes: zero is success. */
enum {
	DEV_OK = 0,
	DEV_ERR_ARGUMENT = 1,
	DEV_ERR_COMPONENT = 2,
	DEV_ERR_PARTITION = 3,
	DEV_ERR_STATE = 4,
};

/* Interface numbers, as the SDK's TypeConverter maps them. */
enum {
	IF_ROOT = 1, IF_DATA_HOLDER = 2, IF_STORAGE = 3, IF_IMAGE_COLLECTOR = 4, IF_TOUCH_PROCESSOR = 5,
	IF_SWAPABLE_MEMORY = 6, IF_CROSS0 = 7, IF_CROSS1 = 8, IF_POLLABLE = 11, IF_POLLING_FORWARDER = 12,
};

/* Partition purposes, asked for by the Get...DataPartitionId calls. */
enum {
	PURPOSE_TOUCH_SCREEN_LAYOUT = 1, PURPOSE_IMAGE_CALIBRATING = 2,
	PURPOSE_IMAGE_PROCESSOR_PARAMETER = 3, PURPOSE_SOUND_WAVE_PROCESSOR_PARAMETER = 4,
};

/* Polling data types. */
enum { POLLING_UNKNOWN = 0, POLLING_IMAGE = 1, POLLING_SOUND_WAVE = 2 };

#define DEV_PATH "ot2020-sim-0"
#define DEV_RESET_ANSWER 0x55

void dev_lock(void);
void dev_unlock(void);

uint8_t dev_component_count(uint8_t comp, uint8_t *count);
uint8_t dev_firmware_version(uint8_t comp, char *type, uint8_t *major, uint8_t *minor, uint16_t *build, uint16_t *revision);
uint8_t dev_check_interface(uint8_t comp, uint8_t id, int *support);
uint8_t dev_path_information(uint8_t comp, uint16_t *delay_us, uint32_t *max_get, uint32_t *max_set, uint32_t *max_exchange, uint32_t *max_in);
uint8_t dev_uuid(uint8_t comp, uint8_t capacity, uint8_t *buffer, uint8_t *length);
uint8_t dev_serial_number(uint8_t comp, uint8_t capacity, uint8_t *buffer, uint8_t *length);
uint8_t dev_set_serial_number(uint8_t comp, const uint8_t *data, uint8_t length);
uint8_t dev_device_tag(uint8_t comp, uint8_t *tag);
uint8_t dev_reset(uint8_t comp);

uint8_t dev_image_information(uint8_t comp, uint8_t *bytes_per_pixel, uint16_t *width, uint16_t *height);
uint8_t dev_sound_wave_information(uint8_t comp, uint8_t *bytes_per_sample, uint16_t *samples_per_frame, uint32_t *min_value, uint32_t *max_value, uint8_t *byte_order);
uint8_t dev_trigger(uint8_t comp);
uint8_t dev_image_data(uint8_t comp, uint32_t offset, uint32_t length, uint8_t *data, uint32_t *actual);
uint8_t dev_image_result(uint8_t comp, uint8_t capacity, uint8_t *buffer, uint8_t *length, uint8_t *frame_index);

uint8_t dev_get_exposure(uint8_t comp, uint16_t *value);
uint8_t dev_set_exposure(uint8_t comp, uint16_t value);
uint8_t dev_get_vertical_offset(uint8_t comp, int8_t *value);
uint8_t dev_set_vertical_offset(uint8_t comp, int8_t value);
uint8_t dev_get_light_source(uint8_t comp, uint8_t *value);
uint8_t dev_set_light_source(uint8_t comp, uint8_t value);
uint8_t dev_get_diagnosis(uint8_t comp, uint8_t *value);
uint8_t dev_set_diagnosis(uint8_t comp, uint8_t value);
uint8_t dev_set_camera_working_mode(uint8_t comp, uint8_t value);

uint8_t dev_partition_ids(uint8_t comp, uint8_t capacity, uint8_t *ids, uint8_t *count);
uint8_t dev_partition_id(uint8_t comp, uint8_t purpose, uint8_t *id);
uint8_t dev_partition_information(uint8_t comp, uint8_t id, uint16_t *sector_size, uint16_t *sector_count, uint16_t *word_size);
uint8_t dev_partition_duration(uint8_t comp, uint8_t id, uint16_t *total, uint16_t *rest);
uint8_t dev_partition_erase(uint8_t comp, uint8_t id, uint16_t sector);
uint8_t dev_partition_read(uint8_t comp, uint8_t id, uint16_t sector, uint16_t offset, uint16_t max_length, uint8_t *data, uint16_t *actual);
uint8_t dev_partition_write(uint8_t comp, uint8_t id, uint16_t sector, uint16_t offset, uint16_t length, const uint8_t *data);

uint8_t dev_swap_capacity(uint8_t comp, uint16_t *capacity);
uint8_t dev_swap_read(uint8_t comp, uint16_t offset, uint16_t capacity, uint8_t *data, uint16_t *length);
uint8_t dev_swap_write(uint8_t comp, uint16_t offset, uint16_t length, const uint8_t *data);
uint8_t dev_image_processor_parameter_size(uint8_t comp, uint16_t *size);
uint8_t dev_create_image_processor_parameter_to_swap(uint8_t comp);
uint8_t dev_swap_save(uint8_t comp, uint8_t id, uint16_t length);
uint8_t dev_swap_load(uint8_t comp, uint8_t id, uint16_t length);

uint8_t dev_polling_information(uint8_t comp, uint8_t *type, uint32_t *size);
uint8_t dev_polling_components(uint8_t comp, uint8_t capacity, uint8_t *data, uint8_t *length);
uint8_t dev_get_polling_status(uint8_t comp, uint8_t *status);
uint8_t dev_set_polling_status(uint8_t comp, uint8_t status);
uint8_t dev_set_report(uint8_t comp, int on);
/* If a component reports, makes its next polling data (one image or one sound-wave frame) into
 * data, which holds at least the polling size, and returns its length; otherwise returns 0. */
uint32_t dev_next_polling_data(uint8_t comp, uint8_t *data);
uint8_t dev_component_total(void);

#endif
