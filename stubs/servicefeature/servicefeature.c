/*
 * Stand-in for the maker's native layout and calibration library ServiceFeature
 * (libServiceFeature.so here) that Ot2020.ServiceFeature.Net binds through NativeLibraryLoader.
 * It exports every entry point 009's NativeInvoker declares, with the signatures of its
 * delegates, and builds plain blobs from the call's input (not the real formats):
 * - touch-screen layout (LAYOUT_SIZE bytes): "TL", length unit, camera count, open and display
 *   areas, each camera's attitude, then a sum of the bytes before it;
 * - image calibration (CALIBRATING_SIZE bytes): "IC", source count, then each source;
 * - image processor parameter dump: "PR", width, height, exposure, vertical offset, a sum of the
 *   column bytes, then each column's focus top and height.
 * Status 0 is success; input that does not fit is refused with a non-zero status.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_CAMERAS 2
#define LAYOUT_SIZE (4 + 2 * 16 + MAX_CAMERAS * 12 + 4)
#define MAX_SOURCES 16
#define CALIBRATING_SIZE (4 + MAX_SOURCES * 12)
#define PARAMETER_HEADER 12

typedef struct __attribute__((packed)) { float top, bottom, left, right; } rectangle_t;
typedef struct __attribute__((packed)) { float x, y, rotate_by_round; } attitude_t;
typedef struct __attribute__((packed)) { float pos, x_tan, y_tan; } source_t;

typedef struct {
	uint32_t width, height;
	uint16_t exposure;
	int8_t vertical_offset;
	uint8_t *focus; /* per column: top, height */
} parameter_t;

enum { OK = 0, REFUSED = 1 };

EXPORT uint32_t ServiceFeatureTouchScreenLayoutSize(void)
{
	return LAYOUT_SIZE;
}

EXPORT uint8_t ServiceFeatureTouchScreenLayoutCreate(uint8_t *output, rectangle_t open_area, rectangle_t display_area, uint8_t camera_count, const attitude_t *attitudes, uint8_t length_unit)
{
	/* Length units 1 to 6: mm, cm, dm, m, in, ft. */
	if (length_unit < 1 || length_unit > 6 || camera_count > MAX_CAMERAS || (camera_count && !attitudes))
		return REFUSED;
	memset(output, 0, LAYOUT_SIZE);
	output[0] = 'T';
	output[1] = 'L';
	output[2] = length_unit;
	output[3] = camera_count;
	memcpy(output + 4, &open_area, 16);
	memcpy(output + 20, &display_area, 16);
	memcpy(output + 36, attitudes, camera_count * sizeof(attitude_t));
	uint32_t sum = 0;
	for (int i = 0; i < LAYOUT_SIZE - 4; i++)
		sum += output[i];
	memcpy(output + LAYOUT_SIZE - 4, &sum, 4);
	return OK;
}

EXPORT uint32_t ServiceFeatureImageCalibratingSize(void)
{
	return CALIBRATING_SIZE;
}

EXPORT uint8_t ServiceFeatureImageCalibratingCreate(uint8_t *output, uint8_t count, const source_t *sources)
{
	if (count > MAX_SOURCES || (count && !sources))
		return REFUSED;
	memset(output, 0, CALIBRATING_SIZE);
	output[0] = 'I';
	output[1] = 'C';
	output[2] = count;
	memcpy(output + 4, sources, count * sizeof(source_t));
	return OK;
}

EXPORT uint8_t ServiceFeatureImageProcessorParameterCreate(void **handle, uint32_t width, uint32_t height)
{
	if (width == 0 || height == 0 || width > 4096 || height > 255)
		return REFUSED;
	parameter_t *p = calloc(1, sizeof(*p));
	p->width = width;
	p->height = height;
	p->exposure = 400;
	p->focus = malloc(2 * width);
	for (uint32_t x = 0; x < width; x++) {
		p->focus[2 * x] = 0;
		p->focus[2 * x + 1] = (uint8_t)height;
	}
	*handle = p;
	return OK;
}

EXPORT uint8_t ServiceFeatureImageProcessorParameterDelete(void *handle)
{
	parameter_t *p = handle;
	if (!p)
		return REFUSED;
	free(p->focus);
	free(p);
	return OK;
}

EXPORT uint32_t ServiceFeatureImageProcessorParameterSize(void *handle)
{
	return PARAMETER_HEADER + 2 * ((parameter_t *)handle)->width;
}

EXPORT uint8_t ServiceFeatureImageProcessorParameterDump(void *handle, uint8_t *value, uint32_t capacity)
{
	parameter_t *p = handle;
	if (capacity < ServiceFeatureImageProcessorParameterSize(handle))
		return REFUSED;
	uint16_t sum = 0;
	for (uint32_t i = 0; i < 2 * p->width; i++)
		sum = (uint16_t)(sum + p->focus[i]);
	uint8_t header[PARAMETER_HEADER] = {
		'P', 'R', (uint8_t)p->width, (uint8_t)(p->width >> 8), (uint8_t)p->height, (uint8_t)(p->height >> 8),
		(uint8_t)p->exposure, (uint8_t)(p->exposure >> 8), (uint8_t)p->vertical_offset, 0, (uint8_t)sum, (uint8_t)(sum >> 8),
	};
	memcpy(value, header, PARAMETER_HEADER);
	memcpy(value + PARAMETER_HEADER, p->focus, 2 * p->width);
	return OK;
}

EXPORT uint8_t ServiceFeatureImageProcessorParameterSetFocus(void *handle, uint16_t x, uint8_t focus_top, uint8_t focus_height)
{
	parameter_t *p = handle;
	if (x >= p->width || focus_top + focus_height > p->height)
		return REFUSED;
	p->focus[2 * x] = focus_top;
	p->focus[2 * x + 1] = focus_height;
	return OK;
}

EXPORT uint8_t ServiceFeatureImageProcessorParameterSetExposure(void *handle, uint16_t value)
{
	((parameter_t *)handle)->exposure = value;
	return OK;
}

EXPORT uint8_t ServiceFeatureImageProcessorParameterSetVerticalOffset(void *handle, int8_t value)
{
	parameter_t *p = handle;
	if (value <= -(int)p->height || value >= (int)p->height)
		return REFUSED;
	p->vertical_offset = value;
	return OK;
}
