/*
 * Stand-in for the Windows HID host that AIBarDeviceManager talks to: the Win32 functions its
 * WindowsAPI and RawInput import from hid.dll, user32.dll and kernel32.dll, with their Windows
 * names and signatures (AIBarDeviceManager.dll.config points those imports here on Mono). Raw
 * Input lists a keyboard, a mouse and, while it is plugged in, the Ot2020 HID device, which
 * answers HidDevice's feature-report protocol from the simulated device in stubs/ot2020 and,
 * while polling report is on, sends its polling data as chunked input reports.
 *
 * Mono only wraps file handles that it opened itself, so the Ot2020 HID device is plugged in by
 * the managed helper in stubs/HidHostStandIn with a callback that opens a FIFO with
 * FileAccess.ReadWrite and returns its fd. Each read/write CreateFile returns a new such fd, and
 * input reports are written into every open one. As a closed Windows handle ends the reads on it,
 * CloseHandle retires its fd: the fd then refers to write-only /dev/null, so further reads fail,
 * and a read already waiting is woken with an empty block. The helper keeps retired fds open, so
 * their numbers are never reused under a reader that is still going.
 */
#define _GNU_SOURCE
#include "../ot2020/device.h"

#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31
#define ERROR_SHARING_VIOLATION 32
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_DEVICE_NOT_CONNECTED 1167
#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define HIDP_STATUS_SUCCESS 0x00110000
#define RIM_TYPEKEYBOARD 1
#define RIM_TYPEHID 2
#define RIDI_DEVICENAME 0x20000007
#define RIDI_DEVICEINFO 0x2000000b

#define REPORT_LENGTH 64
#define MAX_OPEN 4
#define REPORT_ID 0x18
#define OT2020_DEVICE 2
#define INFO_HANDLE 0x100000  /* + device index: opened for attributes only */
#define RAW_HANDLE 0x200000   /* + device index: Raw Input device handle */

enum { TOKEN_GET = 0x01, TOKEN_SET = 0x02, TOKEN_DATA = 0x81, TOKEN_ACK = 0x82, TOKEN_NAK = 0x83, TOKEN_STALL = 0x84 };

typedef struct {
	uint32_t type;
	uint16_t vendor_id, product_id, version, usage_page, usage;
	const char *name;
} device_t;

static const device_t devices[] = {
	{ RIM_TYPEKEYBOARD, 0, 0, 0, 0x01, 0x06, "\\\\?\\hid#vid_0001&pid_0001#keyboard-sim-0#{884b96c3-56ef-11d1-bc8c-00a0c91405dd}" },
	{ RIM_TYPEHID, 0x1234, 0x5678, 0x0100, 0x01, 0x02, "\\\\?\\hid#vid_1234&pid_5678#mouse-sim-0#{4d1e55b2-f16f-11cf-88cb-001111000030}" },
	{ RIM_TYPEHID, 0x2A60, 0x2020, 0x0100, 0xFF00, 0x01, "\\\\?\\hid#vid_2a60&pid_2020#ot2020-sim-0#{4d1e55b2-f16f-11cf-88cb-001111000030}" },
};
#define DEVICE_COUNT (int)(sizeof(devices) / sizeof(devices[0]))

typedef int (*open_fifo_t)(void);

static pthread_mutex_t mutex = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static open_fifo_t open_fifo; /* set while the Ot2020 HID device is plugged in */
static int open_fds[MAX_OPEN], opened, exclusive, reporter_running;
static pthread_t reporter_thread; /* joined by StandInHidUnplug */
static uint8_t reply[REPORT_LENGTH];
static int reply_pending;
static __thread uint32_t last_error;

typedef struct { int32_t size; uint16_t vendor_id, product_id, version; } attributes_t;
typedef struct {
	uint16_t usage, usage_page, input_length, output_length, feature_length, reserved[17];
	uint16_t counts[10];
} caps_t;
typedef struct { void *device; uint32_t type; } raw_device_list_t;
typedef struct {
	uint32_t size, type;
	union {
		struct { uint32_t vendor_id, product_id, version; uint16_t usage_page, usage; } hid;
		struct { uint32_t type, sub_type, mode, function_keys, indicators, keys; } keyboard;
	};
} raw_device_info_t;

static int fail(uint32_t error)
{
	last_error = error;
	return 0;
}

static int present(int index)
{
	return index != OT2020_DEVICE || open_fifo;
}

static int open_slot(intptr_t fd)
{
	for (int i = 0; i < opened; i++)
		if (open_fds[i] == fd)
			return i;
	return -1;
}

/* The device behind a handle: an attributes-only handle, or the plugged device's fd. */
static int device_of(void *handle)
{
	intptr_t h = (intptr_t)handle;
	if (h >= INFO_HANDLE && h < INFO_HANDLE + DEVICE_COUNT && present((int)(h - INFO_HANDLE)))
		return (int)(h - INFO_HANDLE);
	if (open_fifo && open_slot(h) >= 0)
		return OT2020_DEVICE;
	return -1;
}

EXPORT uint32_t GetLastError(void)
{
	return last_error;
}

EXPORT int32_t GetRawInputDeviceList(raw_device_list_t *list, uint32_t *count, uint32_t size)
{
	pthread_mutex_lock(&mutex);
	uint32_t n = 0;
	for (int i = 0; i < DEVICE_COUNT; i++)
		n += present(i);
	int32_t result = -1;
	if (size != sizeof(raw_device_list_t))
		fail(ERROR_INVALID_PARAMETER);
	else if (!list)
		result = 0, *count = n;
	else if (*count < n)
		fail(ERROR_INSUFFICIENT_BUFFER), *count = n;
	else {
		n = 0;
		for (int i = 0; i < DEVICE_COUNT; i++)
			if (present(i))
				list[n++] = (raw_device_list_t){ (void *)(intptr_t)(RAW_HANDLE + i), devices[i].type };
		result = (int32_t)n;
	}
	pthread_mutex_unlock(&mutex);
	return result;
}

/* RIDI_DEVICENAME sizes count characters; RIDI_DEVICEINFO sizes count bytes. */
EXPORT int32_t GetRawInputDeviceInfoA(void *device, uint32_t command, void *data, uint32_t *size)
{
	intptr_t index = (intptr_t)device - RAW_HANDLE;
	int32_t result = -1;
	pthread_mutex_lock(&mutex);
	if (index < 0 || index >= DEVICE_COUNT || !present((int)index))
		fail(ERROR_INVALID_HANDLE);
	else if (command == RIDI_DEVICENAME) {
		uint32_t needed = (uint32_t)strlen(devices[index].name) + 1;
		if (!data || *size < needed)
			*size = needed, fail(ERROR_INSUFFICIENT_BUFFER);
		else
			memcpy(data, devices[index].name, needed), result = (int32_t)needed;
	} else if (command == RIDI_DEVICEINFO) {
		raw_device_info_t info;
		memset(&info, 0, sizeof(info));
		info.size = sizeof(info);
		info.type = devices[index].type;
		if (info.type == RIM_TYPEHID)
			info.hid.vendor_id = devices[index].vendor_id, info.hid.product_id = devices[index].product_id,
			info.hid.version = devices[index].version, info.hid.usage_page = devices[index].usage_page, info.hid.usage = devices[index].usage;
		else
			info.keyboard.type = 4, info.keyboard.function_keys = 12, info.keyboard.keys = 101;
		if (!data || *size < sizeof(info))
			*size = sizeof(info), fail(ERROR_INSUFFICIENT_BUFFER);
		else
			memcpy(data, &info, sizeof(info)), result = (int32_t)sizeof(info);
	} else
		fail(ERROR_INVALID_PARAMETER);
	pthread_mutex_unlock(&mutex);
	return result;
}

static int same_name(const uint16_t *wide, const char *name)
{
	for (; *name; wide++, name++)
		if (*wide != (uint8_t)*name)
			return 0;
	return *wide == 0;
}

/* Without access the file is opened for attributes only; for reading and writing only the
 * plugged Ot2020 device opens, once at a time if exclusive. */
EXPORT void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
	void *handle = (void *)(intptr_t)-1;
	(void)security, (void)disposition, (void)flags, (void)template_file;
	pthread_mutex_lock(&mutex);
	int index = -1;
	for (int i = 0; i < DEVICE_COUNT && name; i++)
		if (present(i) && same_name(name, devices[i].name))
			index = i;
	if (index < 0)
		fail(ERROR_FILE_NOT_FOUND);
	else if ((access & (GENERIC_READ | GENERIC_WRITE)) == 0)
		handle = (void *)(intptr_t)(INFO_HANDLE + index);
	else if (index != OT2020_DEVICE)
		fail(ERROR_ACCESS_DENIED);
	else if (opened && (exclusive || share == 0))
		fail(ERROR_SHARING_VIOLATION);
	else if (opened == MAX_OPEN)
		fail(ERROR_ACCESS_DENIED);
	else {
		int fd = open_fifo();
		if (fd < 0)
			fail(ERROR_GEN_FAILURE);
		else {
			open_fds[opened++] = fd;
			exclusive = share == 0;
			handle = (void *)(intptr_t)fd;
		}
	}
	pthread_mutex_unlock(&mutex);
	return handle;
}

static void retire(int slot)
{
	int fd = open_fds[slot], fifo = dup(fd), devnull = open("/dev/null", O_WRONLY);
	uint8_t wake[REPORT_LENGTH] = { REPORT_ID }; /* offset 0, no bytes, not the last block */
	struct pollfd writable = { fifo, POLLOUT, 0 };
	dup2(devnull, fd);
	close(devnull);
	if (poll(&writable, 1, 0) == 1 && write(fifo, wake, sizeof(wake)) < 0)
		last_error = ERROR_GEN_FAILURE;
	close(fifo);
	open_fds[slot] = open_fds[--opened];
	if (opened == 0)
		exclusive = 0;
}

EXPORT int CloseHandle(void *handle)
{
	int ok = 1;
	pthread_mutex_lock(&mutex);
	int slot = open_slot((intptr_t)handle);
	if (device_of(handle) < 0)
		ok = fail(ERROR_INVALID_HANDLE);
	else if (slot >= 0)
		retire(slot);
	pthread_mutex_unlock(&mutex);
	return ok;
}

EXPORT uint8_t HidD_GetAttributes(void *handle, attributes_t *attributes)
{
	pthread_mutex_lock(&mutex);
	int index = device_of(handle);
	if (index >= 0)
		*attributes = (attributes_t){ sizeof(attributes_t), devices[index].vendor_id, devices[index].product_id, devices[index].version };
	pthread_mutex_unlock(&mutex);
	return index >= 0 ? 1 : (uint8_t)fail(ERROR_INVALID_HANDLE);
}

/* The preparsed data records which device it describes. */
EXPORT uint8_t HidD_GetPreparsedData(void *handle, int **preparsed)
{
	pthread_mutex_lock(&mutex);
	int index = device_of(handle);
	if (index >= 0) {
		*preparsed = malloc(sizeof(int));
		**preparsed = index;
	}
	pthread_mutex_unlock(&mutex);
	return index >= 0 ? 1 : (uint8_t)fail(ERROR_INVALID_HANDLE);
}

EXPORT int32_t HidP_GetCaps(const int *preparsed, caps_t *caps)
{
	memset(caps, 0, sizeof(*caps));
	caps->usage = devices[*preparsed].usage;
	caps->usage_page = devices[*preparsed].usage_page;
	if (*preparsed == OT2020_DEVICE)
		caps->input_length = REPORT_LENGTH, caps->feature_length = REPORT_LENGTH;
	else
		caps->input_length = 8;
	return HIDP_STATUS_SUCCESS;
}

EXPORT uint8_t HidD_FreePreparsedData(int *preparsed)
{
	free(preparsed);
	return 1;
}

EXPORT void HidD_GetHidGuid(uint8_t *guid)
{
	static const uint8_t hid[16] = { 0xB2, 0x55, 0x1E, 0x4D, 0x6F, 0xF1, 0xCF, 0x11, 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };
	memcpy(guid, hid, sizeof(hid));
}

EXPORT void *RegisterDeviceNotificationA(void *recipient, const void *filter, uint32_t flags)
{
	(void)flags;
	return recipient && filter ? (void *)(intptr_t)0x300000 : (void *)(intptr_t)fail(ERROR_INVALID_PARAMETER);
}

EXPORT int UnregisterDeviceNotification(void *handle)
{
	return handle ? 1 : fail(ERROR_INVALID_HANDLE);
}

static uint16_t u16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static void put16(uint8_t *p, uint32_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void put32(uint8_t *p, uint32_t v) { put16(p, v); put16(p + 2, v >> 16); }

/* Answers one request: a Get with Data and its values from byte 8, a Set with Ack, and what the
 * device refuses with Nak (or Stall for an unknown command). */
static void answer(const uint8_t *request)
{
	uint8_t comp = request[3], token = request[4], command = request[5], *out = reply + 8;
	const uint8_t *in = request + 10;
	uint32_t length = 0;
	uint8_t status = DEV_OK, reply_token = token == TOKEN_GET ? TOKEN_DATA : TOKEN_ACK;
	memset(reply, 0, sizeof(reply));
	if (token == TOKEN_GET) {
		switch (command) {
		case 1: {
			char type;
			uint16_t build, revision;
			status = dev_firmware_version(comp, &type, out + 1, out + 2, &build, &revision);
			out[0] = (uint8_t)type, put16(out + 3, build), put16(out + 5, revision), length = 7;
			break;
		}
		case 4: {
			uint16_t delay;
			uint32_t limits[4];
			status = dev_path_information(in[0], &delay, &limits[0], &limits[1], &limits[2], &limits[3]);
			put16(out, delay), length = 18;
			for (int i = 0; i < 4; i++)
				put32(out + 2 + 4 * i, limits[i]);
			break;
		}
		case 10: status = dev_get_vertical_offset(comp, (int8_t *)out), length = 1; break;
		case 11: {
			uint16_t exposure;
			status = dev_get_exposure(comp, &exposure), put16(out, exposure), length = 2;
			break;
		}
		case 12: status = dev_get_light_source(comp, out), length = 1; break;
		case 14: {
			uint16_t size, count, word;
			status = dev_partition_information(comp, in[0], &size, &count, &word);
			put16(out, size), put16(out + 2, count), put16(out + 4, word), length = 6;
			break;
		}
		case 16: {
			uint16_t actual = 0, wanted = u16(in + 5) < REPORT_LENGTH - 8 ? u16(in + 5) : REPORT_LENGTH - 8;
			status = dev_partition_read(comp, in[0], u16(in + 1), u16(in + 3), wanted, out, &actual);
			length = actual;
			break;
		}
		case 17: status = dev_partition_id(comp, PURPOSE_IMAGE_CALIBRATING, out), length = 1; break;
		case 18: status = dev_partition_id(comp, PURPOSE_IMAGE_PROCESSOR_PARAMETER, out), length = 1; break;
		case 19: status = dev_partition_id(comp, PURPOSE_TOUCH_SCREEN_LAYOUT, out), length = 1; break;
		case 37: status = dev_partition_id(comp, PURPOSE_SOUND_WAVE_PROCESSOR_PARAMETER, out), length = 1; break;
		case 20: status = dev_get_diagnosis(comp, out), length = 1; break;
		case 23: {
			uint16_t size;
			status = dev_image_processor_parameter_size(comp, &size), put16(out, size), length = 2;
			break;
		}
		case 30: {
			uint8_t n;
			status = dev_serial_number(comp, in[0] < REPORT_LENGTH - 8 ? in[0] : REPORT_LENGTH - 8, out, &n), length = n;
			break;
		}
		case 33: {
			uint8_t type;
			uint32_t size;
			status = dev_polling_information(comp, &type, &size), put16(out, type), put32(out + 2, size), length = 6;
			break;
		}
		case 34: {
			uint8_t n;
			status = dev_polling_components(comp, REPORT_LENGTH - 8, out, &n), length = n;
			break;
		}
		case 35: {
			uint16_t samples;
			uint32_t min, max;
			status = dev_sound_wave_information(comp, out, &samples, &min, &max, out + 11);
			put16(out + 1, samples), put32(out + 3, min), put32(out + 7, max), length = 12;
			break;
		}
		case 36: status = dev_device_tag(comp, out), length = 1; break;
		case 42: status = dev_get_polling_status(comp, out), length = 1; break;
		default: reply_token = TOKEN_STALL;
		}
	} else if (token == TOKEN_SET) {
		switch (command) {
		case 10: status = dev_set_vertical_offset(comp, (int8_t)in[0]); break;
		case 11: status = dev_set_exposure(comp, u16(in)); break;
		case 12: status = dev_set_light_source(comp, in[0]); break;
		case 15: status = dev_partition_erase(comp, in[0], u16(in + 1)); break;
		case 16: status = dev_partition_write(comp, in[0], u16(in + 1), u16(in + 3), u16(in + 5), in + 7); break;
		case 20: status = dev_set_diagnosis(comp, in[0]); break;
		case 24: status = dev_create_image_processor_parameter_to_swap(comp); break;
		case 25: status = dev_swap_save(comp, in[0], u16(in + 1)); break;
		case 26: status = dev_swap_load(comp, in[0], u16(in + 1)); break;
		case 30: status = dev_set_serial_number(comp, in, request[6]); break;
		case 38: status = dev_set_report(comp, 1); break;
		case 39: status = dev_set_report(comp, 0); break;
		case 40: status = dev_set_camera_working_mode(comp, in[0]); break;
		case 42: status = dev_set_polling_status(comp, in[0]); break;
		default: reply_token = TOKEN_STALL;
		}
	} else
		reply_token = TOKEN_STALL;
	if (status != DEV_OK)
		reply_token = TOKEN_NAK, length = 0;
	if (reply_token != TOKEN_DATA)
		length = 0, memset(out, 0, REPORT_LENGTH - 8);
	reply[0] = REPORT_ID;
	reply[1] = 0x33;
	reply[3] = reply_token;
	put32(reply + 4, length);
	for (uint32_t i = 3; i < 8 + length; i++)
		reply[2] ^= reply[i];
	reply_pending = 1;
}

/* Sends each polling data of a reporting component as 64-byte input reports: a last-block flag
 * at byte 1, the offset at bytes 2-5, the block size at 6-7 and up to 56 payload bytes. */
/* Writes one input report into every open handle that can take it now. */
static void send_input_report(const uint8_t *report)
{
	for (int i = 0; i < opened; i++) {
		struct pollfd writable = { open_fds[i], POLLOUT, 0 };
		if (poll(&writable, 1, 100) != 1 || write(open_fds[i], report, REPORT_LENGTH) != REPORT_LENGTH)
			last_error = ERROR_GEN_FAILURE;
	}
}

static void *reporter(void *unused)
{
	static uint8_t data[8192];
	(void)unused;
	for (;;) {
		usleep(20000);
		pthread_mutex_lock(&mutex);
		if (!open_fifo) {
			pthread_mutex_unlock(&mutex);
			return 0;
		}
		for (uint8_t comp = 0; opened && comp < dev_component_total(); comp++) {
			uint32_t length = dev_next_polling_data(comp, data);
			for (uint32_t offset = 0; offset < length; offset += REPORT_LENGTH - 8) {
				uint8_t report[REPORT_LENGTH] = { REPORT_ID };
				uint32_t block = length - offset < REPORT_LENGTH - 8 ? length - offset : REPORT_LENGTH - 8;
				report[1] = offset + block == length;
				put32(report + 2, offset);
				put16(report + 6, block);
				memcpy(report + 8, data + offset, block);
				send_input_report(report);
			}
		}
		pthread_mutex_unlock(&mutex);
	}
}

/* Whether feature reports can go through this handle; if not, says why. */
static int feature_handle(void *handle)
{
	if (!open_fifo)
		return fail(ERROR_DEVICE_NOT_CONNECTED);
	return device_of(handle) == OT2020_DEVICE || fail(ERROR_INVALID_HANDLE);
}

/* Whether a request has the report id, prefix, payload length and XOR checksum of the protocol. */
static int valid_request(const uint8_t *report, int32_t length)
{
	if (length != REPORT_LENGTH || report[0] != REPORT_ID || report[1] != 0xCC || report[6] > REPORT_LENGTH - 10 || report[7] || report[8] || report[9])
		return fail(ERROR_INVALID_PARAMETER);
	uint8_t sum = 0;
	for (int i = 3; i < 10 + report[6]; i++)
		sum ^= report[i];
	return sum == report[2] || fail(ERROR_GEN_FAILURE);
}

EXPORT uint8_t HidD_SetFeature(void *handle, const uint8_t *report, int32_t length)
{
	pthread_mutex_lock(&mutex);
	int ok = feature_handle(handle) && valid_request(report, length);
	if (ok) {
		answer(report);
		if (!reporter_running)
			reporter_running = pthread_create(&reporter_thread, 0, reporter, 0) == 0;
	}
	pthread_mutex_unlock(&mutex);
	return (uint8_t)ok;
}

EXPORT uint8_t HidD_GetFeature(void *handle, uint8_t *report, int32_t length)
{
	pthread_mutex_lock(&mutex);
	int ok = feature_handle(handle)
		&& ((length >= REPORT_LENGTH && report[0] == REPORT_ID) || fail(ERROR_INVALID_PARAMETER))
		&& (reply_pending || fail(ERROR_GEN_FAILURE));
	if (ok) {
		memcpy(report, reply, REPORT_LENGTH);
		reply_pending = 0;
	}
	pthread_mutex_unlock(&mutex);
	return (uint8_t)ok;
}

/* Plugs the Ot2020 HID device in; open_fifo_callback opens a FIFO and returns its fd. */
EXPORT void StandInHidPlug(open_fifo_t open_fifo_callback)
{
	pthread_mutex_lock(&mutex);
	open_fifo = open_fifo_callback;
	opened = exclusive = reply_pending = 0;
	pthread_mutex_unlock(&mutex);
}

/* Test only: the device sends this 64-byte input report as it is. */
EXPORT void StandInHidSendInputReport(const uint8_t *report)
{
	pthread_mutex_lock(&mutex);
	send_input_report(report);
	pthread_mutex_unlock(&mutex);
}

/* Unplugs the device and returns once its reporter thread has ended. */
EXPORT void StandInHidUnplug(void)
{
	pthread_mutex_lock(&mutex);
	while (opened)
		retire(0);
	open_fifo = 0;
	reply_pending = 0;
	for (uint8_t comp = 0; comp < dev_component_total(); comp++)
		dev_set_report(comp, 0);
	int stop = reporter_running;
	reporter_running = 0;
	pthread_mutex_unlock(&mutex);
	if (stop)
		pthread_join(reporter_thread, 0);
}
