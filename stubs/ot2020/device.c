/*
 * Stand-in for the Ot2020 optical-touch device: the simulated device's state and behaviour,
 * shared by the front ends in stubs/ (see device.h). Component 0 is the root, component 1 a
 * camera, component 2 a sound-wave receiver.
 */
#include "device.h"

#include <pthread.h>
#include <string.h>

#define COMPONENTS 3
#define MAX_PARTITIONS 2
#define IMAGE_WIDTH 128
#define IMAGE_HEIGHT 32
#define SAMPLES_PER_FRAME 128
#define SWAP_CAPACITY 256
#define PARAMETER_SIZE 32
#define SECTOR_MS 25

typedef struct {
	uint8_t id, purpose;
	uint16_t sector_size, sector_count, word_size;
	uint8_t data[72 * 1024];
	uint8_t dirty[72];
} partition_t;

typedef struct {
	char type;
	uint8_t interfaces[8];
	uint8_t polling_type;
	uint16_t exposure;
	int8_t vertical_offset;
	uint8_t light_source, diagnosis, working_mode, polling_status, reporting;
	uint32_t frame;
	uint8_t serial[32], serial_length;
	partition_t partitions[MAX_PARTITIONS];
	uint8_t swap[SWAP_CAPACITY];
} component_t;

static pthread_mutex_t device_mutex;
static pthread_once_t device_once = PTHREAD_ONCE_INIT;
static component_t components[COMPONENTS];

static void partition(partition_t *p, uint8_t id, uint8_t purpose, uint16_t sector_size, uint16_t sector_count, uint16_t word_size)
{
	p->id = id;
	p->purpose = purpose;
	p->sector_size = sector_size;
	p->sector_count = sector_count;
	p->word_size = word_size;
	memset(p->data, 0xFF, sizeof(p->data));
	memset(p->dirty, 0, sizeof(p->dirty));
}

static void defaults(component_t *c)
{
	c->exposure = 400;
	c->vertical_offset = 0;
	c->light_source = 1;
	c->diagnosis = 0;
	c->working_mode = 0;
	c->polling_status = 0x01;
	c->reporting = 0;
	c->frame = 0;
}

static void initialize(void)
{
	static const char *serials[COMPONENTS] = { "OT2020-SIM-0001", "CAM-0001", "SND-0001" };
	static const uint8_t interfaces[COMPONENTS][8] = {
		{ IF_ROOT, IF_DATA_HOLDER, IF_STORAGE, IF_POLLING_FORWARDER },
		{ IF_IMAGE_COLLECTOR, IF_TOUCH_PROCESSOR, IF_SWAPABLE_MEMORY, IF_POLLABLE, IF_DATA_HOLDER, IF_STORAGE },
		{ IF_POLLABLE, IF_DATA_HOLDER, IF_STORAGE },
	};
	pthread_mutexattr_t attr;
	pthread_mutexattr_init(&attr);
	pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&device_mutex, &attr);
	for (int i = 0; i < COMPONENTS; i++) {
		component_t *c = &components[i];
		memset(c, 0, sizeof(*c));
		c->type = "RCS"[i];
		memcpy(c->interfaces, interfaces[i], sizeof(c->interfaces));
		c->polling_type = i == 1 ? POLLING_IMAGE : i == 2 ? POLLING_SOUND_WAVE : POLLING_UNKNOWN;
		c->serial_length = (uint8_t)strlen(serials[i]);
		memcpy(c->serial, serials[i], c->serial_length);
		defaults(c);
	}
	partition(&components[0].partitions[0], 1, PURPOSE_TOUCH_SCREEN_LAYOUT, 128, 4, 4);
	/* A data partition with no purpose that holds more than 64 KiB. */
	partition(&components[0].partitions[1], 5, 0, 1024, 72, 4);
	partition(&components[1].partitions[0], 2, PURPOSE_IMAGE_CALIBRATING, 128, 2, 4);
	partition(&components[1].partitions[1], 3, PURPOSE_IMAGE_PROCESSOR_PARAMETER, 64, 2, 4);
	partition(&components[2].partitions[0], 4, PURPOSE_SOUND_WAVE_PROCESSOR_PARAMETER, 128, 1, 2);
}

void dev_lock(void)
{
	pthread_once(&device_once, initialize);
	pthread_mutex_lock(&device_mutex);
}

void dev_unlock(void)
{
	pthread_mutex_unlock(&device_mutex);
}

uint8_t dev_component_total(void)
{
	return COMPONENTS;
}

/* Every call below runs under the device lock and starts by finding its component. */
#define BEGIN(comp) component_t *c; dev_lock(); if ((comp) >= COMPONENTS) { dev_unlock(); return DEV_ERR_COMPONENT; } c = &components[comp]; (void)c
#define END(status) do { dev_unlock(); return (status); } while (0)

static int has_interface(const component_t *c, uint8_t id)
{
	for (int i = 0; i < 8; i++)
		if (c->interfaces[i] == id)
			return 1;
	return 0;
}

uint8_t dev_component_count(uint8_t comp, uint8_t *count)
{
	BEGIN(comp);
	*count = comp == 0 ? COMPONENTS : 0;
	END(DEV_OK);
}

uint8_t dev_firmware_version(uint8_t comp, char *type, uint8_t *major, uint8_t *minor, uint16_t *build, uint16_t *revision)
{
	BEGIN(comp);
	*type = c->type;
	*major = 1;
	*minor = 2;
	*build = (uint16_t)(300 + comp);
	*revision = 7;
	END(DEV_OK);
}

uint8_t dev_check_interface(uint8_t comp, uint8_t id, int *support)
{
	BEGIN(comp);
	*support = has_interface(c, id);
	END(DEV_OK);
}

uint8_t dev_path_information(uint8_t comp, uint16_t *delay_us, uint32_t *max_get, uint32_t *max_set, uint32_t *max_exchange, uint32_t *max_in)
{
	BEGIN(comp);
	/* Small limits, so images, partitions and swap all move in several chunks. */
	*delay_us = 100;
	*max_get = 56;
	*max_set = 48;
	*max_exchange = 56;
	*max_in = 56;
	END(DEV_OK);
}

static uint32_t fnv1a(const uint8_t *data, int length, uint32_t hash)
{
	for (int i = 0; i < length; i++)
		hash = (hash ^ data[i]) * 16777619u;
	return hash;
}

uint8_t dev_uuid(uint8_t comp, uint8_t capacity, uint8_t *buffer, uint8_t *length)
{
	BEGIN(comp);
	/* A version 1 UUID derived from the device serial number and the component index. */
	uint32_t hash = fnv1a(components[0].serial, components[0].serial_length, 2166136261u);
	hash = fnv1a(&comp, 1, hash);
	uint8_t uuid[16];
	for (int i = 0; i < 16; i++) {
		hash = hash * 1103515245u + 12345u;
		uuid[i] = (uint8_t)(hash >> 24);
	}
	uuid[6] = (uint8_t)((uuid[6] & 0x0F) | 0x10);
	uuid[8] = (uint8_t)((uuid[8] & 0x3F) | 0x80);
	*length = capacity < 16 ? capacity : 16;
	memcpy(buffer, uuid, *length);
	END(DEV_OK);
}

uint8_t dev_serial_number(uint8_t comp, uint8_t capacity, uint8_t *buffer, uint8_t *length)
{
	BEGIN(comp);
	*length = c->serial_length < capacity ? c->serial_length : capacity;
	memcpy(buffer, c->serial, *length);
	END(DEV_OK);
}

uint8_t dev_set_serial_number(uint8_t comp, const uint8_t *data, uint8_t length)
{
	BEGIN(comp);
	if (length == 0 || length > sizeof(c->serial))
		END(DEV_ERR_ARGUMENT);
	memcpy(c->serial, data, length);
	c->serial_length = length;
	END(DEV_OK);
}

uint8_t dev_device_tag(uint8_t comp, uint8_t *tag)
{
	BEGIN(comp);
	/* The tag of the device this component belongs to: a fold of the device serial number. */
	uint8_t value = 0;
	for (int i = 0; i < components[0].serial_length; i++)
		value = (uint8_t)((value << 1 | value >> 7) ^ components[0].serial[i]);
	*tag = value;
	END(DEV_OK);
}

uint8_t dev_reset(uint8_t comp)
{
	BEGIN(comp);
	/* Resetting the root resets every component. */
	for (int i = 0; i < COMPONENTS; i++)
		if (comp == 0 || i == comp)
			defaults(&components[i]);
	END(DEV_RESET_ANSWER);
}

uint8_t dev_image_information(uint8_t comp, uint8_t *bytes_per_pixel, uint16_t *width, uint16_t *height)
{
	BEGIN(comp);
	if (!has_interface(c, IF_IMAGE_COLLECTOR))
		END(DEV_ERR_COMPONENT);
	*bytes_per_pixel = 1;
	*width = IMAGE_WIDTH;
	*height = IMAGE_HEIGHT;
	END(DEV_OK);
}

uint8_t dev_sound_wave_information(uint8_t comp, uint8_t *bytes_per_sample, uint16_t *samples_per_frame, uint32_t *min_value, uint32_t *max_value, uint8_t *byte_order)
{
	BEGIN(comp);
	if (c->polling_type != POLLING_SOUND_WAVE)
		END(DEV_ERR_COMPONENT);
	*bytes_per_sample = 2;
	*samples_per_frame = SAMPLES_PER_FRAME;
	*min_value = 0;
	*max_value = 4095;
	*byte_order = 1; /* little endian */
	END(DEV_OK);
}

/* The camera's picture: a background set by exposure, light source and working mode, with a
 * bright spot that moves one step a frame along the row the vertical offset selects. */
static void make_image(const component_t *c, uint8_t *image)
{
	int background = c->exposure / 16;
	if (background > 80)
		background = 80;
	background += (c->light_source ? 30 : 0) + c->working_mode * 10;
	int cx = (int)(c->frame * 3 % IMAGE_WIDTH);
	int cy = IMAGE_HEIGHT / 2 + c->vertical_offset;
	for (int y = 0; y < IMAGE_HEIGHT; y++) {
		for (int x = 0; x < IMAGE_WIDTH; x++) {
			int dx = x > cx ? x - cx : cx - x;
			int dy = y > cy ? y - cy : cy - y;
			int d = dx + 2 * dy;
			int value = background + (d < 16 ? (16 - d) * 12 : 0) + (int)((x + y + c->frame) & 3);
			image[y * IMAGE_WIDTH + x] = (uint8_t)(value > 255 ? 255 : value);
		}
	}
}

static void make_sound_wave(const component_t *c, uint8_t *samples)
{
	for (int i = 0; i < SAMPLES_PER_FRAME; i++) {
		int phase = (int)((i + c->frame * 8) % 64);
		int value = 2048 + (phase < 32 ? phase : 64 - phase) * 60 - 960;
		samples[2 * i] = (uint8_t)value;
		samples[2 * i + 1] = (uint8_t)(value >> 8);
	}
}

uint8_t dev_trigger(uint8_t comp)
{
	BEGIN(comp);
	/* Triggering the root triggers every camera. */
	for (int i = 0; i < COMPONENTS; i++)
		if ((comp == 0 || i == comp) && has_interface(&components[i], IF_IMAGE_COLLECTOR))
			components[i].frame++;
	END(DEV_OK);
}

uint8_t dev_image_data(uint8_t comp, uint32_t offset, uint32_t length, uint8_t *data, uint32_t *actual)
{
	static uint8_t image[IMAGE_WIDTH * IMAGE_HEIGHT];
	BEGIN(comp);
	if (!has_interface(c, IF_IMAGE_COLLECTOR))
		END(DEV_ERR_COMPONENT);
	if (offset > sizeof(image))
		END(DEV_ERR_ARGUMENT);
	make_image(c, image);
	*actual = sizeof(image) - offset < length ? (uint32_t)sizeof(image) - offset : length;
	memcpy(data, image + offset, *actual);
	END(DEV_OK);
}

uint8_t dev_image_result(uint8_t comp, uint8_t capacity, uint8_t *buffer, uint8_t *length, uint8_t *frame_index)
{
	static uint8_t image[IMAGE_WIDTH * IMAGE_HEIGHT];
	BEGIN(comp);
	if (!has_interface(c, IF_IMAGE_COLLECTOR))
		END(DEV_ERR_COMPONENT);
	make_image(c, image);
	/* Where the brightest pixel lies, how bright it is, and the image's mean. */
	int peak = 0;
	uint32_t sum = 0;
	for (int i = 0; i < (int)sizeof(image); i++) {
		sum += image[i];
		if (image[i] > image[peak])
			peak = i;
	}
	uint8_t result[8] = {
		(uint8_t)c->frame, (uint8_t)(c->frame >> 8),
		(uint8_t)(peak % IMAGE_WIDTH), (uint8_t)(peak % IMAGE_WIDTH >> 8), (uint8_t)(peak / IMAGE_WIDTH),
		image[peak], (uint8_t)(sum / sizeof(image)), 0,
	};
	for (int i = 0; i < 7; i++)
		result[7] ^= result[i];
	*length = capacity < sizeof(result) ? capacity : (uint8_t)sizeof(result);
	memcpy(buffer, result, *length);
	*frame_index = (uint8_t)c->frame;
	END(DEV_OK);
}

#define SETTING(get, set, type, field, interface) \
	uint8_t get(uint8_t comp, type *value) { BEGIN(comp); if (!has_interface(c, interface)) END(DEV_ERR_COMPONENT); *value = c->field; END(DEV_OK); } \
	uint8_t set(uint8_t comp, type value) { BEGIN(comp); if (!has_interface(c, interface)) END(DEV_ERR_COMPONENT); c->field = value; END(DEV_OK); }

SETTING(dev_get_exposure, dev_set_exposure, uint16_t, exposure, IF_TOUCH_PROCESSOR)
SETTING(dev_get_vertical_offset, dev_set_vertical_offset, int8_t, vertical_offset, IF_TOUCH_PROCESSOR)
SETTING(dev_get_light_source, dev_set_light_source, uint8_t, light_source, IF_TOUCH_PROCESSOR)
SETTING(dev_get_diagnosis, dev_set_diagnosis, uint8_t, diagnosis, IF_STORAGE)

uint8_t dev_set_camera_working_mode(uint8_t comp, uint8_t value)
{
	BEGIN(comp);
	if (!has_interface(c, IF_IMAGE_COLLECTOR) || value > 3)
		END(DEV_ERR_ARGUMENT);
	c->working_mode = value;
	END(DEV_OK);
}

static partition_t *find_partition(component_t *c, uint8_t id)
{
	for (int i = 0; i < MAX_PARTITIONS; i++)
		if (c->partitions[i].id != 0 && c->partitions[i].id == id)
			return &c->partitions[i];
	return 0;
}

#define PARTITION(comp, id) partition_t *p; BEGIN(comp); p = find_partition(c, id); if (!p) END(DEV_ERR_PARTITION)

uint8_t dev_partition_ids(uint8_t comp, uint8_t capacity, uint8_t *ids, uint8_t *count)
{
	BEGIN(comp);
	*count = 0;
	for (int i = 0; i < MAX_PARTITIONS && *count < capacity; i++)
		if (c->partitions[i].id != 0)
			ids[(*count)++] = c->partitions[i].id;
	END(DEV_OK);
}

uint8_t dev_partition_id(uint8_t comp, uint8_t purpose, uint8_t *id)
{
	BEGIN(comp);
	for (int i = 0; i < MAX_PARTITIONS; i++) {
		if (c->partitions[i].id != 0 && c->partitions[i].purpose == purpose) {
			*id = c->partitions[i].id;
			END(DEV_OK);
		}
	}
	END(DEV_ERR_PARTITION);
}

uint8_t dev_partition_information(uint8_t comp, uint8_t id, uint16_t *sector_size, uint16_t *sector_count, uint16_t *word_size)
{
	PARTITION(comp, id);
	*sector_size = p->sector_size;
	*sector_count = p->sector_count;
	*word_size = p->word_size;
	END(DEV_OK);
}

uint8_t dev_partition_duration(uint8_t comp, uint8_t id, uint16_t *total, uint16_t *rest)
{
	PARTITION(comp, id);
	/* Programming takes SECTOR_MS a sector; what is written since its erase still needs it. */
	*total = (uint16_t)(p->sector_count * SECTOR_MS);
	*rest = 0;
	for (int i = 0; i < p->sector_count; i++)
		*rest = (uint16_t)(*rest + (p->dirty[i] ? SECTOR_MS : 0));
	END(DEV_OK);
}

uint8_t dev_partition_erase(uint8_t comp, uint8_t id, uint16_t sector)
{
	PARTITION(comp, id);
	if (sector >= p->sector_count)
		END(DEV_ERR_ARGUMENT);
	memset(p->data + sector * p->sector_size, 0xFF, p->sector_size);
	p->dirty[sector] = 0;
	END(DEV_OK);
}

uint8_t dev_partition_read(uint8_t comp, uint8_t id, uint16_t sector, uint16_t offset, uint16_t max_length, uint8_t *data, uint16_t *actual)
{
	PARTITION(comp, id);
	if (sector >= p->sector_count || offset >= p->sector_size)
		END(DEV_ERR_ARGUMENT);
	*actual = p->sector_size - offset < max_length ? (uint16_t)(p->sector_size - offset) : max_length;
	memcpy(data, p->data + sector * p->sector_size + offset, *actual);
	END(DEV_OK);
}

uint8_t dev_partition_write(uint8_t comp, uint8_t id, uint16_t sector, uint16_t offset, uint16_t length, const uint8_t *data)
{
	PARTITION(comp, id);
	if (sector >= p->sector_count || offset % p->word_size != 0 || offset + length > p->sector_size)
		END(DEV_ERR_ARGUMENT);
	memcpy(p->data + sector * p->sector_size + offset, data, length);
	p->dirty[sector] = 1;
	END(DEV_OK);
}

uint8_t dev_swap_capacity(uint8_t comp, uint16_t *capacity)
{
	BEGIN(comp);
	if (!has_interface(c, IF_SWAPABLE_MEMORY))
		END(DEV_ERR_COMPONENT);
	*capacity = SWAP_CAPACITY;
	END(DEV_OK);
}

uint8_t dev_swap_read(uint8_t comp, uint16_t offset, uint16_t capacity, uint8_t *data, uint16_t *length)
{
	BEGIN(comp);
	if (!has_interface(c, IF_SWAPABLE_MEMORY) || offset > SWAP_CAPACITY)
		END(DEV_ERR_ARGUMENT);
	/* At most one incoming transfer's worth at a time. */
	uint16_t n = SWAP_CAPACITY - offset < capacity ? SWAP_CAPACITY - offset : capacity;
	*length = n > 56 ? 56 : n;
	memcpy(data, c->swap + offset, *length);
	END(DEV_OK);
}

uint8_t dev_swap_write(uint8_t comp, uint16_t offset, uint16_t length, const uint8_t *data)
{
	BEGIN(comp);
	if (!has_interface(c, IF_SWAPABLE_MEMORY) || offset + length > SWAP_CAPACITY)
		END(DEV_ERR_ARGUMENT);
	memcpy(c->swap + offset, data, length);
	END(DEV_OK);
}

uint8_t dev_image_processor_parameter_size(uint8_t comp, uint16_t *size)
{
	BEGIN(comp);
	if (!has_interface(c, IF_TOUCH_PROCESSOR))
		END(DEV_ERR_COMPONENT);
	*size = PARAMETER_SIZE;
	END(DEV_OK);
}

uint8_t dev_create_image_processor_parameter_to_swap(uint8_t comp)
{
	BEGIN(comp);
	if (!has_interface(c, IF_TOUCH_PROCESSOR))
		END(DEV_ERR_COMPONENT);
	/* The parameter blob: a mark, the image size and the camera settings, then a checksum. */
	uint8_t *b = c->swap;
	memset(b, 0, PARAMETER_SIZE);
	b[0] = 'I';
	b[1] = 'P';
	b[2] = (uint8_t)IMAGE_WIDTH;
	b[3] = (uint8_t)(IMAGE_WIDTH >> 8);
	b[4] = (uint8_t)IMAGE_HEIGHT;
	b[5] = (uint8_t)(IMAGE_HEIGHT >> 8);
	b[6] = (uint8_t)c->exposure;
	b[7] = (uint8_t)(c->exposure >> 8);
	b[8] = (uint8_t)c->vertical_offset;
	b[9] = c->light_source;
	b[10] = c->working_mode;
	for (int i = 0; i < PARAMETER_SIZE - 1; i++)
		b[PARAMETER_SIZE - 1] ^= b[i];
	END(DEV_OK);
}

/* Whether length bytes fit both the component's swap and the partition. */
static int swap_fits(const component_t *c, const partition_t *p, uint16_t length)
{
	return has_interface(c, IF_SWAPABLE_MEMORY) && length <= SWAP_CAPACITY && length <= p->sector_size * p->sector_count;
}

uint8_t dev_swap_save(uint8_t comp, uint8_t id, uint16_t length)
{
	PARTITION(comp, id);
	if (!swap_fits(c, p, length))
		END(DEV_ERR_ARGUMENT);
	memset(p->data, 0xFF, p->sector_size * p->sector_count);
	memcpy(p->data, c->swap, length);
	for (int i = 0; i < p->sector_count; i++)
		p->dirty[i] = i * p->sector_size < length;
	END(DEV_OK);
}

uint8_t dev_swap_load(uint8_t comp, uint8_t id, uint16_t length)
{
	PARTITION(comp, id);
	if (!swap_fits(c, p, length))
		END(DEV_ERR_ARGUMENT);
	memcpy(c->swap, p->data, length);
	END(DEV_OK);
}

uint8_t dev_polling_information(uint8_t comp, uint8_t *type, uint32_t *size)
{
	BEGIN(comp);
	*type = c->polling_type;
	*size = c->polling_type == POLLING_IMAGE ? IMAGE_WIDTH * IMAGE_HEIGHT : c->polling_type == POLLING_SOUND_WAVE ? 2 * SAMPLES_PER_FRAME : 0;
	END(DEV_OK);
}

uint8_t dev_polling_components(uint8_t comp, uint8_t capacity, uint8_t *data, uint8_t *length)
{
	BEGIN(comp);
	if (!has_interface(c, IF_POLLING_FORWARDER))
		END(DEV_ERR_COMPONENT);
	*length = 0;
	for (uint8_t i = 0; i < COMPONENTS && *length < capacity; i++)
		if (has_interface(&components[i], IF_POLLABLE))
			data[(*length)++] = i;
	END(DEV_OK);
}

uint8_t dev_get_polling_status(uint8_t comp, uint8_t *status)
{
	BEGIN(comp);
	if (!has_interface(c, IF_POLLABLE))
		END(DEV_ERR_COMPONENT);
	*status = c->polling_status;
	END(DEV_OK);
}

uint8_t dev_set_polling_status(uint8_t comp, uint8_t status)
{
	BEGIN(comp);
	if (!has_interface(c, IF_POLLABLE))
		END(DEV_ERR_COMPONENT);
	c->polling_status = status;
	END(DEV_OK);
}

uint8_t dev_set_report(uint8_t comp, int on)
{
	BEGIN(comp);
	if (!has_interface(c, IF_POLLABLE))
		END(DEV_ERR_COMPONENT);
	c->reporting = on ? 1 : 0;
	END(DEV_OK);
}

uint32_t dev_next_polling_data(uint8_t comp, uint8_t *data)
{
	uint32_t length = 0;
	dev_lock();
	if (comp < COMPONENTS && components[comp].reporting) {
		component_t *c = &components[comp];
		c->frame++;
		if (c->polling_type == POLLING_IMAGE) {
			make_image(c, data);
			length = IMAGE_WIDTH * IMAGE_HEIGHT;
		} else if (c->polling_type == POLLING_SOUND_WAVE) {
			make_sound_wave(c, data);
			length = 2 * SAMPLES_PER_FRAME;
		}
	}
	dev_unlock();
	return length;
}
