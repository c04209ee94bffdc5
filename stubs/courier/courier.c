/* Stand-in for the native zip engine WzCourier32.dll / WzCourier64.dll, which can't be had on
 * Linux. It is not the vendor's library: it keeps the same exports, with the signatures that
 * MiraTia's NativeMethods declares, writes real archives through libzip, and answers the dialogs
 * as a user who accepts what they show. Strings arrive as UTF-16. */
#include "../common/stubutil.h"

#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zip.h>

/* MiraTia.API.Encryption, Compression, ConversionFlag, ValidateFileFlag and ValidateFileResult. */
enum { CRYPT_CLASSIC = 1, CRYPT_AES128 = 2, CRYPT_AES256 = 4 };
enum { COMPRESSION_BEST = -1, COMPRESSION_DEFLATE = 8 };
enum { CONVERT_TO_PDF_SELECTED = 0x01, WATERMARK_PDF_SELECTED = 0x04 };
enum { VFNF_NO_PATH = 0x2 };
enum { VFN_OK = 0, VFN_EMPTY = 1, VFN_INVALID = 2, VFN_LONG = 3, VFN_HAS_PATH = 4 };

/* The QuavoTor major versions this engine supports, both inclusive. */
enum { MIN_QUAVOTOR_VERSION = 20, MAX_QUAVOTOR_VERSION = 30 };

#define QUAVOTOR_KEY "Software\\BeldeTo Computing\\QuavoTor"

typedef int (*store_string_fn)(const uint16_t *s);
typedef int (*check_default_fn)(int flag, void *owner);

typedef struct {
    char *zip_name, *temp_folder, *password;
    char **files;
    size_t file_count;
    int encrypt, compression;
    bool ignore_in_use, last_zip_ok;
} zip_context;

static void replace(char **field, const uint16_t *value)
{
    free(*field);
    *field = u16_to_u8(value);
}

void *CreateZipContext(void)
{
    zip_context *c = calloc(1, sizeof *c);
    if (c) c->compression = COMPRESSION_DEFLATE;
    return c;
}

void DestroyZipContext(zip_context *c)
{
    if (!c) return;
    free(c->zip_name);
    free(c->temp_folder);
    free(c->password);
    for (size_t i = 0; i < c->file_count; i++) free(c->files[i]);
    free(c->files);
    free(c);
}

void SetZipName(zip_context *c, const uint16_t *name) { replace(&c->zip_name, name); }
void SetTempFolder(zip_context *c, const uint16_t *folder) { replace(&c->temp_folder, folder); }
void SetPassword(zip_context *c, const uint16_t *password) { replace(&c->password, password); }
void SetEncrypt(zip_context *c, int method) { c->encrypt = method; }
void SetCompression(zip_context *c, int method) { c->compression = method; }
void SetIgnoreInUse(zip_context *c, bool value) { c->ignore_in_use = value; }

void AddFile(zip_context *c, const uint16_t *name)
{
    if (!name) return;
    c->files = realloc(c->files, (c->file_count + 1) * sizeof *c->files);
    c->files[c->file_count++] = u16_to_u8(name);
}

static int encryption_method(int encrypt)
{
    if (encrypt & CRYPT_AES256) return ZIP_EM_AES_256;
    if (encrypt & CRYPT_AES128) return ZIP_EM_AES_128;
    if (encrypt & CRYPT_CLASSIC) return ZIP_EM_TRAD_PKWARE;
    return ZIP_EM_NONE;
}

static const char *base_name(const char *path)
{
    const char *slash = strrchr(path, '/');
    return slash ? slash + 1 : path;
}

/* Writes the archive; 0 on success. */
static int write_zip(zip_context *c)
{
    int method = encryption_method(c->encrypt);
    if (!c->zip_name || !*c->zip_name || c->file_count == 0) return 1;
    if (method != ZIP_EM_NONE && (!c->password || !*c->password)) return 2;

    char *path;
    if (!strchr(c->zip_name, '/') && c->temp_folder && *c->temp_folder) {
        path = malloc(strlen(c->temp_folder) + strlen(c->zip_name) + 2);
        sprintf(path, "%s/%s", c->temp_folder, c->zip_name);
    } else {
        path = strdup(c->zip_name);
    }

    int error;
    zip_t *za = zip_open(path, ZIP_CREATE | ZIP_TRUNCATE, &error);
    free(path);
    if (!za) return 3;

    size_t added = 0;
    for (size_t i = 0; i < c->file_count; i++) {
        const char *file = c->files[i];
        FILE *probe = fopen(file, "rb");
        if (!probe) {
            if (c->ignore_in_use) continue;
            zip_discard(za);
            return 4;
        }
        fclose(probe);
        zip_source_t *src = zip_source_file(za, file, 0, -1);
        zip_int64_t idx = src ? zip_file_add(za, base_name(file), src, ZIP_FL_ENC_UTF_8 | ZIP_FL_OVERWRITE) : -1;
        if (idx < 0) {
            if (src) zip_source_free(src);
            zip_discard(za);
            return 5;
        }
        zip_set_file_compression(za, (zip_uint64_t)idx, ZIP_CM_DEFLATE,
                                 c->compression == COMPRESSION_BEST ? 9 : 0);
        if (method != ZIP_EM_NONE && zip_file_set_encryption(za, (zip_uint64_t)idx, (zip_uint16_t)method, c->password) < 0) {
            zip_discard(za);
            return 6;
        }
        added++;
    }
    if (added == 0) {
        zip_discard(za);
        return 7;
    }
    return zip_close(za) == 0 ? 0 : 8;
}

int Zip(void *hwnd, zip_context *c)
{
    (void)hwnd;
    int result = write_zip(c);
    c->last_zip_ok = result == 0;
    return result;
}

/* The results and reminder window: shows nothing, answers as for an unregistered copy. */
bool ResultsNag(void *hwnd, zip_context *c)
{
    (void)hwnd;
    return c->last_zip_ok;
}

/* The save dialog, as a user who accepts what it shows. */
bool SaveAsZipDlg(void *hwnd, const uint16_t *init_folder, const uint16_t *default_name,
                  store_string_fn store, int *encryption, int *compression, int *conversion_flag,
                  check_default_fn check_default)
{
    (void)encryption;
    (void)compression;
    if (!default_name || !*default_name) return false;

    char *folder = u16_to_u8(init_folder), *name = u16_to_u8(default_name);
    const char *dot = strrchr(name, '.');
    bool has_ext = dot && dot != name && dot[1] && !strchr(dot, '/');
    size_t len = strlen(folder ? folder : "") + strlen(name) + 6;
    char *full = malloc(len);
    const char *sep = folder && *folder && folder[strlen(folder) - 1] != '/' ? "/" : "";
    snprintf(full, len, "%s%s%s%s", folder ? folder : "", sep, name, has_ext ? "" : ".zip");

    static const int checked[] = { CONVERT_TO_PDF_SELECTED, WATERMARK_PDF_SELECTED };
    for (int i = 0; i < 2; i++)
        if ((*conversion_flag & checked[i]) && check_default && check_default(checked[i], hwnd) == 0)
            *conversion_flag &= ~checked[i];

    uint16_t *full16 = u8_to_u16(full, NULL);
    store(full16);
    free(full16);
    free(full);
    free(folder);
    free(name);
    return true;
}

/* The large-file picker, as a user who selects every file in the folder. */
bool FileSelectDlg(void *hwnd, const uint16_t *path16, store_string_fn store)
{
    (void)hwnd;
    char *path = u16_to_u8(path16);
    size_t count;
    char **names = list_files(path, &count);
    for (size_t i = 0; i < count; i++) {
        char *full = malloc(strlen(path) + strlen(names[i]) + 2);
        sprintf(full, "%s/%s", path, names[i]);
        uint16_t *s = u8_to_u16(full, NULL);
        store(s);
        free(s);
        free(full);
        free(names[i]);
    }
    free(names);
    free(path);
    return count > 0;
}

int ValidateFilespec(const uint16_t *name, int flags)
{
    if (!name) return VFN_EMPTY;
    size_t n = u16len(name), blank = 0;
    for (size_t i = 0; i < n; i++)
        if (name[i] == ' ' || name[i] == '\t') blank++;
    if (blank == n) return VFN_EMPTY;
    if (flags & VFNF_NO_PATH)
        for (size_t i = 0; i < n; i++)
            if (name[i] == '\\' || name[i] == '/') return VFN_HAS_PATH;
    for (size_t i = 0; i < n; i++)
        if (name[i] < 32 || (name[i] < 128 && strchr("<>:\"|?*", (char)name[i]))) return VFN_INVALID;
    return n > 255 ? VFN_LONG : VFN_OK;
}

void GetWZVerRangeForExpress(uint32_t *min, uint32_t *max)
{
    *min = MIN_QUAVOTOR_VERSION;
    *max = MAX_QUAVOTOR_VERSION;
}

uint32_t GetQuavoTorVersionInfo(uint32_t *minor)
{
    unsigned major = 0, min = 0;
    char *version = monoreg_read(QUAVOTOR_KEY, "Version");
    if (!version || sscanf(version, "%u.%u", &major, &min) < 1) major = min = 0;
    free(version);
    *minor = min;
    return major;
}

int AllowedEncryptMethods(void)
{
    char *allowed = monoreg_read(QUAVOTOR_KEY "\\Policies", "AllowedEncryption");
    int methods = allowed ? atoi(allowed) : CRYPT_CLASSIC | CRYPT_AES128 | CRYPT_AES256;
    free(allowed);
    return methods;
}
