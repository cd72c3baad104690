/*
 * Stand-in for the native AIBar API (AIBarAPI.dll; libAIBarAPI.so here) and the touch bar behind
 * it, as Gardenor.AIBar's Interop imports it (Cdecl, Windows BOOL as int). One simulated bar is
 * plugged: Initialize reports it from the bar's thread, which then sends a 26-byte touch report
 * of a moving touch every 10 ms while a data callback is registered. Each session plugs the bar
 * under a handle of its own, never handed out before; a handle of an ended session is unknown.
 * Two calls exist for tests only and nothing in Gardenor.AIBar calls them:
 * StandInAIBarSendReport (the bar sends the given bytes) and StandInAIBarUnplug.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define REPORT_LENGTH 26
#define WIDTH 4096
#define HEIGHT 256

typedef void (*arrival_t)(void *handle);
typedef void (*removed_t)(void *handle);
typedef void (*data_t)(void *handle, const uint8_t *data, int32_t length);

typedef struct {
	void *handle;
	int plugged;
	uint8_t simulate_touch_screen;
	removed_t removed;
	data_t data;
	uint32_t frame;
} bar_t;

static pthread_mutex_t mutex = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static bar_t bar;
static arrival_t arrival;
static int running;
static pthread_t thread;
static uintptr_t sessions;

static int is_bar(void *handle)
{
	return handle && handle == bar.handle;
}

static bar_t *find(void *handle)
{
	return is_bar(handle) && bar.plugged ? &bar : 0;
}

/* One frame of the moving touch: finger 0 slides along the bar, finger 1 is up. */
static void make_report(bar_t *b, uint8_t *report)
{
	uint16_t x = (uint16_t)(b->frame * 37 % WIDTH), y = (uint16_t)(HEIGHT / 2 + b->frame % 16);
	uint16_t touch[5] = { x, y, 40, 40, 0 };
	memset(report, 0, REPORT_LENGTH);
	report[0] = 0x0A;             /* report id */
	report[1] = 0x04 | 0x40;      /* frame completed, valid */
	report[2] = b->frame % 50 == 0 ? 0x01 : 0x02; /* down, then moving */
	memcpy(report + 3, touch, sizeof(touch));
	report[13] = 0x00;            /* finger 1: up */
	uint16_t scan_time = (uint16_t)(b->frame * 10);
	memcpy(report + 24, &scan_time, 2);
}

static void *run(void *unused)
{
	uint8_t report[REPORT_LENGTH];
	(void)unused;
	pthread_mutex_lock(&mutex);
	if (running && arrival)
		arrival(bar.handle);
	pthread_mutex_unlock(&mutex);
	for (;;) {
		usleep(10000);
		pthread_mutex_lock(&mutex);
		if (!running) {
			pthread_mutex_unlock(&mutex);
			return 0;
		}
		if (bar.plugged && bar.data) {
			bar.frame++;
			make_report(&bar, report);
			bar.data(bar.handle, report, REPORT_LENGTH);
		}
		pthread_mutex_unlock(&mutex);
	}
}

/* Owner types: 1 window application, 2 service. */
EXPORT int InitializAIBarAPI(int owner_type, arrival_t arrival_notify)
{
	if ((owner_type != 1 && owner_type != 2) || !arrival_notify)
		return 0;
	pthread_mutex_lock(&mutex);
	int started = !running;
	if (started) {
		arrival = arrival_notify;
		bar = (bar_t){ .handle = (void *)++sessions, .plugged = 1 };
		running = pthread_create(&thread, 0, run, 0) == 0;
	}
	pthread_mutex_unlock(&mutex);
	return started && running;
}

EXPORT void CleanupAIBarAPI(void)
{
	pthread_mutex_lock(&mutex);
	int was_running = running;
	running = 0;
	bar = (bar_t){ 0 };
	arrival = 0;
	pthread_mutex_unlock(&mutex);
	if (was_running && !pthread_equal(thread, pthread_self()))
		pthread_join(thread, 0);
}

#define WITH_BAR(handle, body) do { int ok = 0; pthread_mutex_lock(&mutex); bar_t *b = find(handle); if (b) { body; ok = 1; } pthread_mutex_unlock(&mutex); return ok; } while (0)

EXPORT int RegisterAIBarRemovedNotify(void *handle, removed_t removed_notify)
{
	WITH_BAR(handle, b->removed = removed_notify);
}

EXPORT void UnregisterAIBarRemovedNotify(void *handle)
{
	pthread_mutex_lock(&mutex);
	if (is_bar(handle))
		bar.removed = 0;
	pthread_mutex_unlock(&mutex);
}

EXPORT int RegisterAIBarDataReceivedNotify(void *handle, data_t data_received)
{
	WITH_BAR(handle, b->data = data_received);
}

EXPORT void UnregisterAIBarDataReceivedNotify(void *handle)
{
	pthread_mutex_lock(&mutex);
	if (is_bar(handle))
		bar.data = 0;
	pthread_mutex_unlock(&mutex);
}

/* Writes at most max_length bytes, the terminating zero included; returns the path's length. */
EXPORT int GetAIBarDevicePath(void *handle, char *path, int max_length)
{
	int length = 0;
	pthread_mutex_lock(&mutex);
	if (find(handle) && max_length > 0)
		length = snprintf(path, (size_t)max_length, "\\\\?\\hid#vid_2a60&pid_0a01#aibar-sim-0");
	pthread_mutex_unlock(&mutex);
	return length;
}

EXPORT int SimulateTouchScreen(void *handle, int enabled)
{
	WITH_BAR(handle, b->simulate_touch_screen = enabled != 0);
}

/* The tag is a fold of the device path. */
EXPORT int GetAIBarTag(void *handle, uint8_t *tag)
{
	char path[128];
	if (GetAIBarDevicePath(handle, path, sizeof(path)) == 0)
		return 0;
	uint8_t value = 0;
	for (char *p = path; *p; p++)
		value = (uint8_t)((value << 1 | value >> 7) ^ (uint8_t)*p);
	*tag = value;
	return 1;
}

EXPORT int GetAIBarWidth(void *handle, uint16_t *width)
{
	WITH_BAR(handle, *width = WIDTH);
}

EXPORT int GetAIBarHeight(void *handle, uint16_t *height)
{
	WITH_BAR(handle, *height = HEIGHT);
}

/* Test only: the bar sends these bytes to its data callback, if one is still registered. */
EXPORT int StandInAIBarSendReport(void *handle, const uint8_t *data, int32_t length)
{
	int sent = 0;
	pthread_mutex_lock(&mutex);
	if (is_bar(handle) && bar.data) {
		bar.data(handle, data, length);
		sent = 1;
	}
	pthread_mutex_unlock(&mutex);
	return sent;
}

/* Test only: the bar is unplugged; its removed callback is called. */
EXPORT int StandInAIBarUnplug(void *handle)
{
	WITH_BAR(handle, if (b->removed) b->removed(handle); b->plugged = 0);
}
