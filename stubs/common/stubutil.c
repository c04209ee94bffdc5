/* Shared helpers of the native stand-ins in stubs/ (not part of any real Windows or vendor
 * library): see stubutil.h. */
#include "stubutil.h"

#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

size_t u16len(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

char *u16_to_u8(const uint16_t *s)
{
    if (!s) return NULL;
    size_t n = u16len(s);
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

uint16_t *u8_to_u16(const char *s, size_t *units)
{
    if (!s) return NULL;
    const unsigned char *p = (const unsigned char *)s;
    uint16_t *out = malloc((strlen(s) + 1) * sizeof(uint16_t)), *q = out;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; *q++ = 0xD800 | (c >> 10); *q++ = 0xDC00 | (c & 0x3FF); }
        else *q++ = (uint16_t)c;
    }
    *q = 0;
    if (units) *units = (size_t)(q - out);
    return out;
}

uint16_t *u16_dup(const uint16_t *s)
{
    if (!s) return NULL;
    size_t bytes = (u16len(s) + 1) * sizeof(uint16_t);
    return memcpy(malloc(bytes), s, bytes);
}

void u16_copy(uint16_t *dst, size_t cap, const uint16_t *src)
{
    if (!dst || cap == 0) return;
    size_t n = src ? u16len(src) : 0;
    if (n >= cap) n = cap - 1;
    if (n) memcpy(dst, src, n * sizeof(uint16_t));
    dst[n] = 0;
}

static int compare_names(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

char **list_files(const char *folder, size_t *count)
{
    char **names = NULL;
    *count = 0;
    DIR *dir = folder ? opendir(folder) : NULL;
    struct dirent *e;
    while (dir && (e = readdir(dir))) {
        char *path = malloc(strlen(folder) + strlen(e->d_name) + 2);
        sprintf(path, "%s/%s", folder, e->d_name);
        struct stat st;
        if (stat(path, &st) == 0 && S_ISREG(st.st_mode)) {
            names = realloc(names, (*count + 1) * sizeof *names);
            names[(*count)++] = strdup(e->d_name);
        }
        free(path);
    }
    if (dir) closedir(dir);
    qsort(names, *count, sizeof *names, compare_names);
    return names;
}

char *monoreg_key_dir(const char *subkey)
{
    const char *base = getenv("MONO_REGISTRY_PATH");
    if (!base || !*base) base = "/etc/mono/registry";
    size_t len = strlen(base) + strlen("/LocalMachine/") + strlen(subkey) + 1;
    char *dir = malloc(len);
    char *p = dir + sprintf(dir, "%s/LocalMachine/", base);
    for (const char *s = subkey; *s; s++)
        *p++ = *s == '\\' ? '/' : (char)tolower((unsigned char)*s);
    *p = 0;
    struct stat st;
    if (stat(dir, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(dir);
        return NULL;
    }
    return dir;
}

/* Undoes the XML escapes Mono writes: &lt; &gt; &amp; &quot; &apos; and &#N;. */
static char *xml_unescape(const char *s, size_t n)
{
    static const char *names[] = { "lt;", "gt;", "amp;", "quot;", "apos;" };
    static const char chars[] = "<>&\"'";
    char *out = malloc(n + 1), *q = out;
    for (size_t i = 0; i < n; i++) {
        if (s[i] == '&') {
            int k;
            for (k = 0; k < 5; k++)
                if (strncmp(s + i + 1, names[k], strlen(names[k])) == 0) break;
            if (k < 5) { *q++ = chars[k]; i += strlen(names[k]); continue; }
            if (s[i + 1] == '#') {
                char *end;
                long c = s[i + 2] == 'x' ? strtol(s + i + 3, &end, 16) : strtol(s + i + 2, &end, 10);
                if (*end == ';' && c > 0 && c < 0x80) { *q++ = (char)c; i = (size_t)(end - s); continue; }
            }
        }
        *q++ = s[i];
    }
    *q = 0;
    return out;
}

char *monoreg_value(const char *dir, const char *name, char *type)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/values.xml", dir);
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *xml = malloc(size + 1);
    size = (long)fread(xml, 1, size, f);
    xml[size] = 0;
    fclose(f);

    char *result = NULL;
    for (char *v = strstr(xml, "<value "); v && !result; v = strstr(v + 1, "<value ")) {
        char *tag_end = strchr(v, '>');
        char *n = strstr(v, "name=\"");
        if (!tag_end || !n || n > tag_end) continue;
        n += 6;
        char *n_end = strchr(n, '"');
        char *value_name = xml_unescape(n, (size_t)(n_end - n));
        int match = strcmp(value_name, name) == 0;
        free(value_name);
        if (!match) continue;
        char *t = strstr(v, "type=\"");
        if (type) {
            type[0] = 0;
            if (t && t < tag_end) sscanf(t + 6, "%15[^\"]", type);
        }
        if (tag_end[-1] == '/') { result = strdup(""); break; }
        char *close = strstr(tag_end, "</value>");
        if (close) result = xml_unescape(tag_end + 1, (size_t)(close - tag_end - 1));
    }
    free(xml);
    return result;
}

char *monoreg_read(const char *subkey, const char *name)
{
    char *dir = monoreg_key_dir(subkey);
    if (!dir) return NULL;
    char *value = monoreg_value(dir, name, NULL);
    free(dir);
    return value;
}
