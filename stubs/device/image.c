/*
 * Stand-in for the media device's native library (libxmsl): writes the small blank images that
 * its frame grab produces, a black PNG or a mid-grey JPEG, with no image library. See README.md
 * ("Stand-ins").
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "image.h"

static uint32_t crc32_of(const uint8_t *data, size_t size, uint32_t crc)
{
    size_t i;
    int k;
    crc = ~crc;
    for (i = 0; i < size; i++)
    {
        crc ^= data[i];
        for (k = 0; k < 8; k++)
            crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1u)));
    }
    return ~crc;
}

static void put32(uint8_t *p, uint32_t v)
{
    p[0] = (uint8_t)(v >> 24); p[1] = (uint8_t)(v >> 16); p[2] = (uint8_t)(v >> 8); p[3] = (uint8_t)v;
}

static int write_chunk(FILE *f, const char *type, const uint8_t *data, uint32_t size)
{
    uint8_t head[8], tail[4];
    put32(head, size);
    memcpy(head + 4, type, 4);
    uint32_t crc = crc32_of(head + 4, 4, 0);
    crc = crc32_of(data, size, crc);
    put32(tail, crc);
    return fwrite(head, 1, 8, f) == 8 && fwrite(data, 1, size, f) == size && fwrite(tail, 1, 4, f) == 4;
}

int write_blank_png(const char *path, uint32_t width, uint32_t height)
{
    static const uint8_t signature[8] = { 0x89, 'P', 'N', 'G', '\r', '\n', 0x1A, '\n' };
    size_t row = 1 + (size_t)width * 3;
    size_t raw_size = row * height;
    size_t blocks = raw_size / 65535 + 1;
    size_t z_size = 2 + blocks * 5 + raw_size + 4;
    uint8_t ihdr[13];
    uint8_t *z = calloc(1, z_size);
    size_t pos = 0, done = 0;
    uint32_t a = 1, b = 0;
    int ok;

    if (z == NULL)
        return 0;
    put32(ihdr, width);
    put32(ihdr + 4, height);
    ihdr[8] = 8; ihdr[9] = 2; ihdr[10] = 0; ihdr[11] = 0; ihdr[12] = 0;

    /* zlib stream of stored blocks; the raw data is all zero (filter 0, black pixels). */
    z[pos++] = 0x78; z[pos++] = 0x01;
    while (done < raw_size)
    {
        size_t n = raw_size - done > 65535 ? 65535 : raw_size - done;
        z[pos++] = (uint8_t)(done + n == raw_size);
        z[pos++] = (uint8_t)n; z[pos++] = (uint8_t)(n >> 8);
        z[pos++] = (uint8_t)~n; z[pos++] = (uint8_t)(~n >> 8);
        pos += n;
        done += n;
    }
    for (done = 0; done < raw_size; done++)
    {
        a = a % 65521u;           /* each data byte is 0 */
        b = (b + a) % 65521u;
    }
    put32(z + pos, (b << 16) | a);
    pos += 4;

    FILE *f = fopen(path, "wb");
    if (f == NULL)
    {
        free(z);
        return 0;
    }
    ok = fwrite(signature, 1, 8, f) == 8 && write_chunk(f, "IHDR", ihdr, 13) &&
         write_chunk(f, "IDAT", z, (uint32_t)pos) && write_chunk(f, "IEND", NULL, 0);
    free(z);
    return fclose(f) == 0 && ok;
}

int write_blank_jpeg(const char *path, uint32_t width, uint32_t height)
{
    static const uint8_t soi[2] = { 0xFF, 0xD8 }, eoi[2] = { 0xFF, 0xD9 };
    /* Huffman tables with one code "0": DC difference category 0, and AC end-of-block. */
    static const uint8_t dht[2][23] = {
        { 0xFF, 0xC4, 0x00, 0x14, 0x00, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x00 },
        { 0xFF, 0xC4, 0x00, 0x14, 0x10, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x00 },
    };
    static const uint8_t sos[10] = { 0xFF, 0xDA, 0x00, 0x08, 1, 1, 0x00, 0, 63, 0 };
    uint8_t dqt[69] = { 0xFF, 0xDB, 0x00, 0x43, 0x00 };
    uint8_t sof[13] = { 0xFF, 0xC0, 0x00, 0x0B, 8, 0, 0, 0, 0, 1, 1, 0x11, 0 };
    size_t block_count = (size_t)((width + 7) / 8) * ((height + 7) / 8);
    size_t scan_size = (block_count * 2 + 7) / 8;
    uint8_t *scan = calloc(1, scan_size ? scan_size : 1);
    int ok;

    if (scan == NULL)
        return 0;
    memset(dqt + 5, 1, 64);
    sof[5] = (uint8_t)(height >> 8); sof[6] = (uint8_t)height;
    sof[7] = (uint8_t)(width >> 8); sof[8] = (uint8_t)width;
    /* Every block is "0" "0" (all coefficients zero, so mid-grey); pad the last byte with ones. */
    if ((block_count * 2) % 8)
        scan[scan_size - 1] = (uint8_t)(0xFFu >> ((block_count * 2) % 8));

    FILE *f = fopen(path, "wb");
    if (f == NULL)
    {
        free(scan);
        return 0;
    }
    ok = fwrite(soi, 1, 2, f) == 2 && fwrite(dqt, 1, sizeof(dqt), f) == sizeof(dqt) &&
         fwrite(sof, 1, sizeof(sof), f) == sizeof(sof) && fwrite(dht[0], 1, 22, f) == 22 &&
         fwrite(dht[1], 1, 22, f) == 22 && fwrite(sos, 1, sizeof(sos), f) == sizeof(sos) &&
         fwrite(scan, 1, scan_size, f) == scan_size && fwrite(eoi, 1, 2, f) == 2;
    free(scan);
    return fclose(f) == 0 && ok;
}
