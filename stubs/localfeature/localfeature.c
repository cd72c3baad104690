/*
 * Stand-in for the maker's native image and camera-fitting library LocalFeature
 * (libLocalFeature.so here) that Ot2020.LocalService.Net binds through NativeLibraryLoader. It
 * exports every entry point 007's NativeInvoker declares, with the signatures of its delegates.
 * These are plain, deterministic computations from the call's input, not the real algorithms:
 * - an image processor result (RESULT_SIZE bytes) says where the bright pixels of an image lie:
 *   found flag, peak value, bright pixel count, centroid x and y in 1/16 pixel;
 * - a camera fitter's point is the mean of the cameras' centroids, shifted by the first two
 *   bytes of each camera's calibration;
 * - a fit reports every item's point, and writes the layout it was made from with its last
 *   bytes replaced by a record of the fit.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define RESULT_SIZE 8

typedef struct __attribute__((packed)) {
	const uint8_t *ptr;
	uint32_t length;
} input_t;

typedef struct __attribute__((packed)) {
	uint8_t *ptr;
	uint32_t capacity;
	uint32_t *length;
} output_t;

typedef struct __attribute__((packed)) {
	uint8_t is_exist;
	uint16_t x, y;
} point_t;

typedef void (*progress_t)(void *destination, uint8_t percentage);
typedef void (*preview_t)(void *destination, uint16_t group, uint16_t x, uint16_t y);

typedef struct {
	uint16_t width, height;
	uint8_t threshold;
} processor_t;

typedef struct {
	uint8_t type, camera_count;
	uint32_t count;
	uint8_t *items; /* count items of camera_count results each */
} collection_t;

typedef struct {
	uint8_t camera_count;
	uint8_t *layout;
	uint32_t layout_length;
	int8_t (*shift)[2]; /* per camera: x and y shift from its calibration */
} fitter_t;

static uint8_t *copy(const uint8_t *data, uint32_t length)
{
	uint8_t *result = malloc(length ? length : 1);
	if (length)
		memcpy(result, data, length);
	return result;
}

EXPORT uint32_t LocalFeatureImageProcessorResultSize(void)
{
	return RESULT_SIZE;
}

/* The first parameter byte is the brightness threshold; without parameters it is 128. */
EXPORT void *LocalFeatureImageProcessorCreate(uint16_t width, uint16_t height, input_t parameters)
{
	processor_t *p = malloc(sizeof(*p));
	p->width = width;
	p->height = height;
	p->threshold = parameters.ptr && parameters.length ? parameters.ptr[0] : 128;
	return p;
}

EXPORT void LocalFeatureImageProcessorDelete(void *context)
{
	free(context);
}

EXPORT void LocalFeatureImageProcessorProcess(void *context, input_t image, uint8_t *result)
{
	processor_t *p = context;
	uint32_t pixels = (uint32_t)p->width * p->height, count = 0, sx = 0, sy = 0;
	uint8_t peak = 0;
	if (image.length < pixels)
		pixels = image.length;
	for (uint32_t i = 0; image.ptr && i < pixels; i++) {
		uint8_t v = image.ptr[i];
		if (v > peak)
			peak = v;
		if (v >= p->threshold) {
			count++;
			sx += i % p->width;
			sy += i / p->width;
		}
	}
	uint16_t cx = count ? (uint16_t)(sx * 16 / count) : 0;
	uint16_t cy = count ? (uint16_t)(sy * 16 / count) : 0;
	uint8_t r[RESULT_SIZE] = { count != 0, peak, (uint8_t)count, (uint8_t)(count >> 8), (uint8_t)cx, (uint8_t)(cx >> 8), (uint8_t)cy, (uint8_t)(cy >> 8) };
	memcpy(result, r, RESULT_SIZE);
}

EXPORT void *LocalFeatureCameraFitterSourceCollectionCreate(uint8_t type, uint8_t camera_count)
{
	collection_t *c = calloc(1, sizeof(*c));
	c->type = type;
	c->camera_count = camera_count;
	return c;
}

EXPORT void LocalFeatureCameraFitterSourceCollectionDelete(void *context)
{
	collection_t *c = context;
	if (c) {
		free(c->items);
		free(c);
	}
}

EXPORT void LocalFeatureCameraFitterSourceCollectionAddItem(void *context, const uint8_t **results)
{
	collection_t *c = context;
	uint32_t size = (uint32_t)c->camera_count * RESULT_SIZE;
	c->items = realloc(c->items, (c->count + 1) * size + 1);
	for (uint8_t i = 0; i < c->camera_count; i++)
		memcpy(c->items + c->count * size + i * RESULT_SIZE, results[i], RESULT_SIZE);
	c->count++;
}

EXPORT void *LocalFeatureCameraFitterCreate(input_t layout, uint8_t camera_count, const input_t *calibrating)
{
	fitter_t *f = calloc(1, sizeof(*f));
	f->camera_count = camera_count;
	f->layout = copy(layout.ptr, layout.length);
	f->layout_length = layout.length;
	f->shift = calloc(camera_count + 1, sizeof(*f->shift));
	for (uint8_t i = 0; i < camera_count; i++)
		for (uint32_t j = 0; j < 2 && calibrating[i].ptr && j < calibrating[i].length; j++)
			f->shift[i][j] = (int8_t)calibrating[i].ptr[j];
	return f;
}

EXPORT void LocalFeatureCameraFitterDelete(void *context)
{
	fitter_t *f = context;
	if (f) {
		free(f->layout);
		free(f->shift);
		free(f);
	}
}

/* One point from one result per camera; none exists unless every camera found something. */
static point_t locate(const fitter_t *f, const uint8_t *const *results)
{
	point_t point = { 0, 0, 0 };
	int32_t sx = 0, sy = 0;
	for (uint8_t i = 0; i < f->camera_count; i++) {
		const uint8_t *r = results[i];
		if (!r || !r[0])
			return point;
		sx += (r[4] | r[5] << 8) / 16 + f->shift[i][0];
		sy += (r[6] | r[7] << 8) / 16 + f->shift[i][1];
	}
	if (f->camera_count == 0)
		return point;
	sx /= f->camera_count;
	sy /= f->camera_count;
	point.is_exist = 1;
	point.x = (uint16_t)(sx < 0 ? 0 : sx);
	point.y = (uint16_t)(sy < 0 ? 0 : sy);
	return point;
}

EXPORT void LocalFeatureCameraFitterPrecalculate(void *context, const uint8_t **results, point_t *output)
{
	*output = locate(context, (const uint8_t *const *)results);
}

EXPORT uint8_t LocalFeatureCameraFitterFit(void *context, uint16_t count, void **collections, output_t layout,
	void *progress_destination, progress_t on_progress, void *preview_destination, preview_t on_preview)
{
	fitter_t *f = context;
	uint32_t total = 0, done = 0, found = 0, sx = 0, sy = 0;
	for (uint16_t g = 0; g < count; g++)
		total += ((collection_t *)collections[g])->count;
	if (total == 0)
		return 1; /* nothing to fit */
	if (on_progress)
		on_progress(progress_destination, 0);
	for (uint16_t g = 0; g < count; g++) {
		collection_t *c = collections[g];
		for (uint32_t item = 0; item < c->count; item++) {
			const uint8_t *results[256];
			for (uint8_t i = 0; i < f->camera_count; i++)
				results[i] = i < c->camera_count ? c->items + (item * c->camera_count + i) * RESULT_SIZE : 0;
			point_t point = locate(f, results);
			if (point.is_exist) {
				found++;
				sx += point.x;
				sy += point.y;
				if (on_preview)
					on_preview(preview_destination, g, point.x, point.y);
			}
			done++;
			if (on_progress && done < total)
				on_progress(progress_destination, (uint8_t)(done * 100 / total));
		}
	}
	if (found == 0)
		return 2; /* no item gave a point */
	uint32_t length = f->layout_length < layout.capacity ? f->layout_length : layout.capacity;
	memcpy(layout.ptr, f->layout, length);
	/* The fit record: items fitted and their mean point, over the layout's last 6 bytes. */
	uint16_t record[3] = { (uint16_t)found, (uint16_t)(sx / found), (uint16_t)(sy / found) };
	if (length >= sizeof(record))
		memcpy(layout.ptr + length - sizeof(record), record, sizeof(record));
	*layout.length = length;
	if (on_progress)
		on_progress(progress_destination, 100);
	return 0;
}
