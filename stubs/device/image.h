/*
 * Stand-in for the media device's native library (libxmsl): writes the small blank images that
 * its frame grab produces. See README.md ("Stand-ins").
 */
#ifndef XMSL_IMAGE_H
#define XMSL_IMAGE_H

#include <stdint.h>

/* Black RGB PNG (uncompressed deflate blocks). Returns 1 on success. */
int write_blank_png(const char *path, uint32_t width, uint32_t height);

/* Mid-grey baseline greyscale JPEG. Returns 1 on success. */
int write_blank_jpeg(const char *path, uint32_t width, uint32_t height);

#endif
