/* Stand-ins for the Windows APIs MiraTia calls (Advapi32.dll, kernel32.dll, user32.dll, gdi32),
 * which Mono doesn't provide on Linux. They are not Windows: only the called functions, each
 * doing on Linux what the library needs of it. */
#include "../common/stubutil.h"

#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

enum { ERROR_SUCCESS = 0, ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_HANDLE = 6, ERROR_MORE_DATA = 234 };
enum { REG_SZ = 1, REG_DWORD = 4 };
#define HKEY_LOCAL_MACHINE 0x80000002u

/* Advapi32.dll: HKEY_LOCAL_MACHINE keys in the registry that Mono keeps. Both registry views
 * read that one store; an open key is the folder that holds it. */
int32_t RegOpenKeyEx(void *hkey, const uint16_t *subkey, int32_t options, int32_t sam, char **result)
{
    (void)options;
    (void)sam;
    *result = NULL;
    if ((uint32_t)(uintptr_t)hkey != HKEY_LOCAL_MACHINE) return ERROR_INVALID_HANDLE;
    char *name = u16_to_u8(subkey);
    *result = monoreg_key_dir(name ? name : "");
    free(name);
    return *result ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
}

int32_t RegCloseKey(char *key)
{
    free(key);
    return ERROR_SUCCESS;
}

/* A string value is copied as UTF-16 with its terminator; *size is the byte count. */
int32_t RegQueryValueEx(char *key, const uint16_t *value_name, int32_t reserved, int32_t *type,
                        void *data, int32_t *size)
{
    (void)reserved;
    if (!key) return ERROR_INVALID_HANDLE;
    char *name = u16_to_u8(value_name), kind[16];
    char *text = monoreg_value(key, name ? name : "", kind);
    free(name);
    if (!text) return ERROR_FILE_NOT_FOUND;

    int32_t result = ERROR_SUCCESS;
    if (strcmp(kind, "int") == 0) {
        uint32_t dword = (uint32_t)strtol(text, NULL, 10);
        *type = REG_DWORD;
        if (*size < 4) result = ERROR_MORE_DATA;
        else if (data) memcpy(data, &dword, 4);
        *size = 4;
    } else {
        size_t units;
        uint16_t *wide = u8_to_u16(text, &units);
        int32_t bytes = (int32_t)((units + 1) * sizeof(uint16_t));
        *type = REG_SZ;
        if (*size < bytes) result = ERROR_MORE_DATA;
        else if (data) memcpy(data, wide, (size_t)bytes);
        *size = bytes;
        free(wide);
    }
    free(text);
    return result;
}

/* kernel32.dll: Linux file systems have no short names, so, as Windows does on a volume without
 * them, the short path is the path itself. Returns its length when it fits in the buffer, the
 * size it needs when it doesn't, and 0 for a path that doesn't exist. Strings are UTF-8 here. */
int32_t GetShortPathName(const char *path, char *short_path, int32_t length)
{
    struct stat st;
    if (!path || stat(path, &st) != 0) return 0;
    int32_t n = (int32_t)strlen(path);
    if (n >= length) return n + 1;
    memcpy(short_path, path, (size_t)n + 1);
    return n;
}

/* user32.dll: the window belongs to Mono's own Windows Forms, which takes no native messages. */
intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd;
    (void)msg;
    (void)wparam;
    (void)lparam;
    return 0;
}

/* gdi32: under Mono an HBITMAP is a GDI+ image, freed with libgdiplus. Non-zero on success. */
int32_t DeleteObject(void *object)
{
    void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
    int (*dispose)(void *) = gdiplus ? (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage") : NULL;
    return object && dispose && dispose(object) == 0;
}
