/* Stand-in for Windows' gdi32.dll off Windows: a DIB section is plain memory, its handle a BITMAP. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    int32_t bmType, bmWidth, bmHeight, bmWidthBytes;
    uint16_t bmPlanes, bmBitsPixel;
    void *bmBits;
} BITMAP;

/* info: a BITMAPINFOHEADER, biWidth and biHeight its ints 1 and 2, biBitCount its short 7 */
void *CreateDIBSection(void *hdc, const int32_t *info, uint32_t usage, void **bits, void *section, uint32_t offset)
{
    BITMAP *bitmap = calloc(1, sizeof(BITMAP));
    bitmap->bmWidth = info[1];
    bitmap->bmHeight = abs(info[2]);
    bitmap->bmBitsPixel = ((const uint16_t *)info)[7];
    bitmap->bmWidthBytes = (info[1] * bitmap->bmBitsPixel + 31) / 32 * 4;
    bitmap->bmBits = *bits = calloc(bitmap->bmHeight, bitmap->bmWidthBytes);
    return bitmap;
}

int GetObject(void *handle, int size, void *out)
{
    memcpy(out, handle, size);
    return size;
}

int DeleteObject(void *handle)
{
    free(((BITMAP *)handle)->bmBits);
    free(handle);
    return 1;
}
