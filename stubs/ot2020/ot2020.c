/*
 * Stand-in for the native Ot2020 SDK library (libOt2020.so here, Ot2020.dll on Windows) that
 * Ot2020.Sdk.Net binds through NativeLibraryLoader. It exports every entry point that
 * NativeInterface/Invoker.cs declares, with the signatures of its delegates, and answers them
 * from the simulated device in device.c. Strings are the platform's "Auto" strings, which are
 * 8-bit on Mono here.
 */
#define _GNU_SOURCE
#include "device.h"

#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_HANDLES 8
#define MAX_RECEIVINGS 16
#define MAX_POLLING_DATA 8192

typedef void (*device_callback)(void *destination, const char *path, const char *sn);
typedef void (*processed_image_callback)(void *destination, uint8_t comp, uint8_t frame_index, const uint8_t *buffer, uint8_t length);
typedef void (*polling_data_callback)(void *destination, const uint8_t *buffer, uint32_t length);

typedef struct {
	int used;
	processed_image_callback processed_image;
	polling_data_callback polling_data;
	void *destination;
} receiving_t;

static int handles[MAX_HANDLES];
static receiving_t receivings[MAX_RECEIVINGS];
static int reporter_running;
static pthread_mutex_t receiving_mutex = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

/* A device handle is the address of one slot of handles; it is valid while that slot is open. */
static int valid(void *device)
{
	int *slot = device;
	return slot >= handles && slot < handles + MAX_HANDLES && *slot;
}

#define CHECK(device) do { if (!valid(device)) return DEV_ERR_STATE; } while (0)

EXPORT void Ot2020GetVersion(uint8_t *major, uint8_t *minor, uint16_t *build, uint16_t *revision)
{
	*major = 1;
	*minor = 0;
	*build = 2020;
	*revision = 1;
}

EXPORT void Ot2020EnumerateDevices(device_callback callback, void *destination)
{
	uint8_t sn[33], length;
	dev_serial_number(0, sizeof(sn) - 1, sn, &length);
	sn[length] = 0;
	callback(destination, DEV_PATH, (const char *)sn);
}

EXPORT uint8_t Ot2020OpenDevice(const char *path, void **device)
{
	if (path == 0 || strcmp(path, DEV_PATH) != 0)
		return DEV_ERR_ARGUMENT;
	for (int i = 0; i < MAX_HANDLES; i++) {
		if (!handles[i]) {
			handles[i] = 1;
			*device = &handles[i];
			return DEV_OK;
		}
	}
	return DEV_ERR_STATE;
}

EXPORT void Ot2020CloseDevice(void *device)
{
	if (valid(device))
		*(int *)device = 0;
}

EXPORT uint8_t Ot2020ExchangeImageResult(void *device, uint8_t comp, uint8_t *buffer, uint8_t capacity, uint8_t *length)
{
	uint8_t frame_index;
	CHECK(device);
	return dev_image_result(comp, capacity, buffer, length, &frame_index);
}

EXPORT uint8_t Ot2020GetFirmwareVersion(void *device, uint8_t comp, char *type, uint8_t *major, uint8_t *minor, uint16_t *build, uint16_t *revision)
{
	CHECK(device);
	return dev_firmware_version(comp, type, major, minor, build, revision);
}

EXPORT uint8_t Ot2020CheckInterface(void *device, uint8_t comp, uint8_t interface_id, int32_t *result)
{
	int support;
	CHECK(device);
	uint8_t status = dev_check_interface(comp, interface_id, &support);
	if (status == DEV_OK)
		*result = support;
	return status;
}

EXPORT uint8_t Ot2020GetComponentCount(void *device, uint8_t comp, uint8_t *result)
{
	CHECK(device);
	return dev_component_count(comp, result);
}

EXPORT uint8_t Ot2020GetPathInformation(void *device, uint8_t comp, uint8_t comp_offset, uint16_t *delay_us, uint32_t *max_get, uint32_t *max_set, uint32_t *max_exchange, uint32_t *max_in)
{
	CHECK(device);
	return dev_path_information((uint8_t)(comp + comp_offset), delay_us, max_get, max_set, max_exchange, max_in);
}

EXPORT uint8_t Ot2020GetComponentUuid(void *device, uint8_t comp, uint8_t capacity, uint8_t *buffer, uint8_t *length)
{
	CHECK(device);
	return dev_uuid(comp, capacity, buffer, length);
}

EXPORT uint8_t Ot2020TriggerAll(void *device, uint8_t comp)
{
	CHECK(device);
	uint8_t status = dev_trigger(comp);
	if (status != DEV_OK)
		return status;
	/* Each open receiving gets the processed image of every camera that took a new image. */
	pthread_mutex_lock(&receiving_mutex);
	for (uint8_t camera = 0; camera < dev_component_total(); camera++) {
		uint8_t result[64], length, frame_index;
		if ((comp != 0 && camera != comp) || dev_image_result(camera, sizeof(result), result, &length, &frame_index) != DEV_OK)
			continue;
		for (int i = 0; i < MAX_RECEIVINGS; i++)
			if (receivings[i].used && receivings[i].processed_image)
				receivings[i].processed_image(receivings[i].destination, camera, frame_index, result, length);
	}
	pthread_mutex_unlock(&receiving_mutex);
	return DEV_OK;
}

EXPORT uint8_t Ot2020GetAllDataPartitionId(void *device, uint8_t comp, uint8_t *ids, uint8_t max_length, uint8_t *actual_length)
{
	CHECK(device);
	return dev_partition_ids(comp, max_length, ids, actual_length);
}

EXPORT uint8_t Ot2020GetDataPartitionInformation(void *device, uint8_t comp, uint8_t id, uint16_t *sector_size, uint16_t *sector_count, uint16_t *word_size)
{
	CHECK(device);
	return dev_partition_information(comp, id, sector_size, sector_count, word_size);
}

EXPORT uint8_t Ot2020GetDataPartitionDuration(void *device, uint8_t comp, uint8_t id, uint16_t *total, uint16_t *rest)
{
	CHECK(device);
	return dev_partition_duration(comp, id, total, rest);
}

EXPORT uint8_t Ot2020DataPartitionErase(void *device, uint8_t comp, uint8_t id, uint16_t sector)
{
	CHECK(device);
	return dev_partition_erase(comp, id, sector);
}

EXPORT uint8_t Ot2020DataPartitionRead(void *device, uint8_t comp, uint8_t id, uint16_t sector, uint16_t offset, uint16_t max_length, uint8_t *data, uint16_t *actual_length)
{
	CHECK(device);
	return dev_partition_read(comp, id, sector, offset, max_length, data, actual_length);
}

EXPORT uint8_t Ot2020DataPartitionWrite(void *device, uint8_t comp, uint8_t id, uint16_t sector, uint16_t offset, uint16_t length, const uint8_t *data)
{
	CHECK(device);
	return dev_partition_write(comp, id, sector, offset, length, data);
}

EXPORT uint8_t Ot2020GetDataPartitionIdImageCalibrating(void *device, uint8_t comp, uint8_t *value)
{
	CHECK(device);
	return dev_partition_id(comp, PURPOSE_IMAGE_CALIBRATING, value);
}

EXPORT uint8_t Ot2020GetDataPartitionIdImageProcessorParameter(void *device, uint8_t comp, uint8_t *value)
{
	CHECK(device);
	return dev_partition_id(comp, PURPOSE_IMAGE_PROCESSOR_PARAMETER, value);
}

EXPORT uint8_t Ot2020GetDataPartitionIdTouchScreenLayout(void *device, uint8_t comp, uint8_t *value)
{
	CHECK(device);
	return dev_partition_id(comp, PURPOSE_TOUCH_SCREEN_LAYOUT, value);
}

EXPORT uint8_t Ot2020GetDataPartitionIdSoundWaveProcessorParameter(void *device, uint8_t comp, uint8_t *value)
{
	CHECK(device);
	return dev_partition_id(comp, PURPOSE_SOUND_WAVE_PROCESSOR_PARAMETER, value);
}

EXPORT uint8_t Ot2020GetImageInformation(void *device, uint8_t comp, uint8_t *bytes_per_pixel, uint16_t *width, uint16_t *height)
{
	CHECK(device);
	return dev_image_information(comp, bytes_per_pixel, width, height);
}

EXPORT uint8_t Ot2020GetSoundWaveInformation(void *device, uint8_t comp, uint8_t *bytes_per_sample, uint16_t *samples_per_frame, uint32_t *min_value, uint32_t *max_value, uint8_t *byte_order)
{
	CHECK(device);
	return dev_sound_wave_information(comp, bytes_per_sample, samples_per_frame, min_value, max_value, byte_order);
}

EXPORT uint8_t Ot2020GetImageData(void *device, uint8_t comp, uint32_t offset, uint32_t length, uint8_t *data, uint32_t *actual_length)
{
	CHECK(device);
	return dev_image_data(comp, offset, length, data, actual_length);
}

EXPORT uint8_t Ot2020GetVerticalOffset(void *device, uint8_t comp, int8_t *value)
{
	CHECK(device);
	return dev_get_vertical_offset(comp, value);
}

EXPORT uint8_t Ot2020SetVerticalOffset(void *device, uint8_t comp, int8_t value)
{
	CHECK(device);
	return dev_set_vertical_offset(comp, value);
}

EXPORT uint8_t Ot2020GetExposure(void *device, uint8_t comp, uint16_t *value)
{
	CHECK(device);
	return dev_get_exposure(comp, value);
}

EXPORT uint8_t Ot2020SetExposure(void *device, uint8_t comp, uint16_t value)
{
	CHECK(device);
	return dev_set_exposure(comp, value);
}

EXPORT uint8_t Ot2020GetLightSource(void *device, uint8_t comp, uint8_t *value)
{
	CHECK(device);
	return dev_get_light_source(comp, value);
}

EXPORT uint8_t Ot2020SetLightSource(void *device, uint8_t comp, uint8_t value)
{
	CHECK(device);
	return dev_set_light_source(comp, value);
}

EXPORT uint8_t Ot2020GetDiagnosis(void *device, uint8_t comp, uint8_t *value)
{
	CHECK(device);
	return dev_get_diagnosis(comp, value);
}

EXPORT uint8_t Ot2020SetDiagnosis(void *device, uint8_t comp, uint8_t value)
{
	CHECK(device);
	return dev_set_diagnosis(comp, value);
}

/* The device thread: while a component reports and a receiving is open, it sends one polling
 * data a frame, every 20 ms, to the raw-data callback of each open receiving. */
static void *reporter(void *unused)
{
	static uint8_t data[MAX_POLLING_DATA];
	(void)unused;
	for (;;) {
		usleep(20000);
		pthread_mutex_lock(&receiving_mutex);
		int reporting = 0, open = 0;
		for (int i = 0; i < MAX_RECEIVINGS; i++)
			open |= receivings[i].used;
		for (uint8_t comp = 0; comp < dev_component_total() && open; comp++) {
			uint32_t length = dev_next_polling_data(comp, data);
			if (length == 0)
				continue;
			reporting = 1;
			for (int i = 0; i < MAX_RECEIVINGS; i++)
				if (receivings[i].used && receivings[i].polling_data)
					receivings[i].polling_data(receivings[i].destination, data, length);
		}
		if (!reporting || !open) {
			reporter_running = 0;
			pthread_mutex_unlock(&receiving_mutex);
			return 0;
		}
		pthread_mutex_unlock(&receiving_mutex);
	}
}

static void start_reporter(void)
{
	pthread_mutex_lock(&receiving_mutex);
	if (!reporter_running) {
		pthread_t thread;
		if (pthread_create(&thread, 0, reporter, 0) == 0) {
			pthread_detach(thread);
			reporter_running = 1;
		}
	}
	pthread_mutex_unlock(&receiving_mutex);
}

EXPORT uint8_t Ot2020CreateReceiving(void *device, processed_image_callback processed_image, polling_data_callback polling_data, void *destination, void **receiving)
{
	CHECK(device);
	pthread_mutex_lock(&receiving_mutex);
	for (int i = 0; i < MAX_RECEIVINGS; i++) {
		if (!receivings[i].used) {
			receivings[i] = (receiving_t){ 1, processed_image, polling_data, destination };
			*receiving = &receivings[i];
			pthread_mutex_unlock(&receiving_mutex);
			start_reporter();
			return DEV_OK;
		}
	}
	pthread_mutex_unlock(&receiving_mutex);
	return DEV_ERR_STATE;
}

/* After this returns, the receiving's callbacks are not called again. */
EXPORT uint8_t Ot2020DeleteReceiving(void *receiving)
{
	receiving_t *r = receiving;
	if (r < receivings || r >= receivings + MAX_RECEIVINGS || !r->used)
		return DEV_ERR_ARGUMENT;
	pthread_mutex_lock(&receiving_mutex);
	r->used = 0;
	pthread_mutex_unlock(&receiving_mutex);
	return DEV_OK;
}

EXPORT uint8_t Ot2020GetSwapCapacity(void *device, uint8_t comp, uint16_t *value)
{
	CHECK(device);
	return dev_swap_capacity(comp, value);
}

EXPORT uint8_t Ot2020SwapRead(void *device, uint8_t comp, uint16_t offset, uint16_t capacity, uint8_t *data, uint16_t *length)
{
	CHECK(device);
	return dev_swap_read(comp, offset, capacity, data, length);
}

EXPORT uint8_t Ot2020SwapWrite(void *device, uint8_t comp, uint16_t offset, uint16_t length, const uint8_t *data)
{
	CHECK(device);
	return dev_swap_write(comp, offset, length, data);
}

EXPORT uint8_t Ot2020GetImageProcessorParameterSize(void *device, uint8_t comp, uint16_t *value)
{
	CHECK(device);
	return dev_image_processor_parameter_size(comp, value);
}

EXPORT uint8_t Ot2020CreateImageProcessorParameterToSwap(void *device, uint8_t comp)
{
	CHECK(device);
	return dev_create_image_processor_parameter_to_swap(comp);
}

EXPORT uint8_t Ot2020SwapSave(void *device, uint8_t comp, uint8_t id, uint16_t length)
{
	CHECK(device);
	return dev_swap_save(comp, id, length);
}

EXPORT uint8_t Ot2020SwapLoad(void *device, uint8_t comp, uint8_t id, uint16_t length)
{
	CHECK(device);
	return dev_swap_load(comp, id, length);
}

EXPORT uint8_t Ot2020GetPollingDataInformation(void *device, uint8_t comp, uint8_t *type, uint32_t *size)
{
	CHECK(device);
	return dev_polling_information(comp, type, size);
}

EXPORT uint8_t Ot2020GetPollingComponents(void *device, uint8_t comp, uint8_t capacity, uint8_t *data, uint8_t *length)
{
	CHECK(device);
	return dev_polling_components(comp, capacity, data, length);
}

EXPORT uint8_t Ot2020GetDeviceTag(void *device, uint8_t comp, uint8_t *value)
{
	CHECK(device);
	return dev_device_tag(comp, value);
}

EXPORT uint8_t Ot2020SetPollingDataReport(void *device, uint8_t comp)
{
	CHECK(device);
	uint8_t status = dev_set_report(comp, 1);
	if (status == DEV_OK)
		start_reporter();
	return status;
}

EXPORT uint8_t Ot2020SetPollingDataNotReport(void *device, uint8_t comp)
{
	CHECK(device);
	return dev_set_report(comp, 0);
}

EXPORT uint8_t Ot2020SetCameraWorkingMode(void *device, uint8_t comp, uint8_t value)
{
	CHECK(device);
	return dev_set_camera_working_mode(comp, value);
}

/* Answers DEV_RESET_ANSWER (0x55) when the component was reset. */
EXPORT uint8_t Ot2020SetDeviceReset(void *device, uint8_t comp)
{
	CHECK(device);
	return dev_reset(comp);
}

EXPORT uint8_t Ot2020SetSerialNumber(void *device, uint8_t comp, const uint8_t *data, uint8_t length)
{
	CHECK(device);
	return dev_set_serial_number(comp, data, length);
}

/* The caller's buffer holds as many bytes as *length says on the way in. */
EXPORT uint8_t Ot2020GetSerialNumber(void *device, uint8_t comp, uint8_t *data, uint8_t *length)
{
	CHECK(device);
	return dev_serial_number(comp, *length, data, length);
}

EXPORT uint8_t Ot2020GetPollingComponentsStatus(void *device, uint8_t comp, uint8_t *value)
{
	CHECK(device);
	return dev_get_polling_status(comp, value);
}

EXPORT uint8_t Ot2020SetPollingComponentsStatus(void *device, uint8_t comp, uint8_t value)
{
	CHECK(device);
	return dev_set_polling_status(comp, value);
}
