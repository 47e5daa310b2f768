/* Stand-in for kernel32's CreateHardLink, which Mono looks up in its own process: loaded with
   LD_PRELOAD, it links existing to target with link(2). Returns nonzero on success and 0 on failure,
   so the launcher then copies the file. */
#include <stdlib.h>
#include <uchar.h>
#include <unistd.h>

static char *utf8(const char16_t *s) {
    size_t n = 0; while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

int CreateHardLink(const char16_t *target, const char16_t *existing, void *security) {
    char *t = utf8(target), *e = utf8(existing);
    int ok = link(e, t) == 0;
    free(t); free(e);
    return ok;
}
