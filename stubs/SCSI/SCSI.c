/*
 * Stand-in for the logger's USB driver SCSI.dll (a device). Built as libSCSI.so; Mono maps the
 * P/Invoke name "SCSI.dll" to it.
 * The logger's memory is the file named by the environment variable TDL_DEVICE_IMAGE: a sequence of
 * segments "u32 LE address, u32 LE length, length bytes". The command byte does not change the
 * address space. Without the file no logger is plugged in.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    void* pointer;
    uint8_t byte;
} UHANDLE;

static uint32_t GetU32(const uint8_t* p)
{
    return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24;
}

/* Reads the whole image; NULL when there is none. */
static uint8_t* LoadImage(long* size)
{
    const char* path = getenv("TDL_DEVICE_IMAGE");
    FILE* f = path ? fopen(path, "rb") : NULL;
    uint8_t* image = NULL;
    if (f == NULL)
    {
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    *size = ftell(f);
    fseek(f, 0, SEEK_SET);
    image = malloc(*size + 8);
    if (image != NULL && fread(image, 1, *size, f) != (size_t)*size)
    {
        free(image);
        image = NULL;
    }
    fclose(f);
    return image;
}

/* Offset in the image of the bytes at [addr, addr + len), or -1 when no segment covers them. */
static long FindRange(const uint8_t* image, long size, uint32_t addr, int len)
{
    long pos = 0;
    while (pos + 8 <= size)
    {
        uint32_t start = GetU32(image + pos);
        uint32_t length = GetU32(image + pos + 4);
        if (addr >= start && (uint64_t)addr + len <= (uint64_t)start + length && pos + 8 + length <= size)
        {
            return pos + 8 + (addr - start);
        }
        pos += 8 + (long)length;
    }
    return -1;
}

int FindDevice(uint16_t* ven, uint16_t* product, uint16_t* ver, UHANDLE* list, int n)
{
    const char* path = getenv("TDL_DEVICE_IMAGE");
    FILE* f = path ? fopen(path, "rb") : NULL;
    if (f == NULL || n < 1)
    {
        return 0;
    }
    fclose(f);
    list[0].pointer = (void*)1;
    list[0].byte = 0;
    return 1;
}

int SendHReadData(void* h, uint8_t cmd, uint8_t* data, int len, int addr)
{
    long size = 0;
    uint8_t* image = LoadImage(&size);
    long at = image ? FindRange(image, size, (uint32_t)addr, len) : -1;
    if (at >= 0)
    {
        memcpy(data, image + at, len);
    }
    free(image);
    return at >= 0;
}

int SendHWriteData(void* h, uint8_t cmd, uint8_t* data, int len, int addr)
{
    long size = 0;
    uint8_t* image = LoadImage(&size);
    const char* path = getenv("TDL_DEVICE_IMAGE");
    long at = image ? FindRange(image, size, (uint32_t)addr, len) : -1;
    FILE* f = NULL;
    int ok = 0;
    if (image == NULL)
    {
        return 0;
    }
    if (at >= 0)
    {
        memcpy(image + at, data, len);
    }
    f = fopen(path, "wb");
    if (f != NULL)
    {
        uint8_t head[8] = { addr, addr >> 8, addr >> 16, addr >> 24, len, len >> 8, len >> 16, len >> 24 };
        ok = fwrite(image, 1, size, f) == (size_t)size;
        if (at < 0)
        {
            ok = ok && fwrite(head, 1, 8, f) == 8 && fwrite(data, 1, len, f) == (size_t)len;
        }
        ok = fclose(f) == 0 && ok;
    }
    free(image);
    return ok;
}
