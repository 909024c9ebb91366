/* Shared by the native stand-ins for the Windows host (mscoree, kernel32, advapi32): Windows hands
   strings over as UTF-16; these turn them into UTF-8 and back, and find the folder a stand-in lies in. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

/* UTF-16 to a new UTF-8 string (NULL stays NULL); the caller frees it. */
static inline char *to_utf8(const wchar16 *s)
{
    size_t n = 0, i = 0;
    char *out;
    if (s == NULL)
        return NULL;
    while (s[n])
        n++;
    out = malloc(n * 3 + 1);
    for (size_t k = 0; k < n; k++) {
        uint32_t c = s[k];
        if (c >= 0xD800 && c < 0xDC00 && k + 1 < n && s[k + 1] >= 0xDC00 && s[k + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++k] - 0xDC00);
        if (c < 0x80)
            out[i++] = c;
        else if (c < 0x800) {
            out[i++] = 0xC0 | c >> 6;
            out[i++] = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            out[i++] = 0xE0 | c >> 12;
            out[i++] = 0x80 | (c >> 6 & 0x3F);
            out[i++] = 0x80 | (c & 0x3F);
        } else {
            out[i++] = 0xF0 | c >> 18;
            out[i++] = 0x80 | (c >> 12 & 0x3F);
            out[i++] = 0x80 | (c >> 6 & 0x3F);
            out[i++] = 0x80 | (c & 0x3F);
        }
    }
    out[i] = 0;
    return out;
}

/* UTF-8 into a UTF-16 buffer of size units, cut to fit and ended by 0; returns the units written. */
static inline int from_utf8(const char *s, wchar16 *out, int size)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    if (size <= 0)
        return 0;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- && (*p & 0xC0) == 0x80)
            c = c << 6 | (*p++ & 0x3F);
        if (n + (c >= 0x10000 ? 2 : 1) >= size)
            break;
        if (c >= 0x10000) {
            out[n++] = 0xD800 + ((c - 0x10000) >> 10);
            out[n++] = 0xDC00 + ((c - 0x10000) & 0x3FF);
        } else
            out[n++] = c;
    }
    out[n] = 0;
    return n;
}

/* The folder this library lies in, ending in '/', followed by name. */
static inline void own_folder(char *buf, size_t size, const char *name)
{
    Dl_info info;
    const char *slash;
    size_t len = 0;
    if (dladdr((void *)own_folder, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/')))
        len = slash - info.dli_fname + 1;
    snprintf(buf, size, "%.*s%s", (int)len, len ? info.dli_fname : "", name);
}
