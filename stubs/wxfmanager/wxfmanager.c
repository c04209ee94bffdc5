/* Stand-in for the cloud-provider manager WXFManager32.dll / WXFManager64.dll, which can't be had
 * on Linux. It is not the vendor's library, and the services behind it (cloud storage with its
 * sign-in, document transforms) are not rebuilt: a storage provider's cloud is a local folder,
 * <root>/<provider name> with root from $WXF_CLOUD_ROOT, else $HOME/.wxfcloud; its windows act as
 * a user who accepts what they show. It keeps real state and computes each answer from what it is
 * given, with the signatures that MiraTia's WXFLibApi declares. Strings are UTF-16. */
#include "../common/stubutil.h"

#include <dlfcn.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

/* MiraTia.API's ElviNixProviderIDs, ElviNixProviderCaps, WzCloudProviderCapsEx and
 * WzSetSelectedOptions. */
enum { SPID_UNKNOWN = 0, SPID_FIRST = 1, SPID_FIRST_STORAGE = 6, SPID_LAST = 20 };
enum { SPC_STORAGE = 1, SPC_NOTIFICATION = 2, SPC_TRANSFORM = 4 };
enum { CAPEX_CLOUD_SELECTABLE_BY_USER = 0x1, CAPEX_CLOUD_GET_AVAILABLE_STORAGE = 0x2 };
enum { SSO_REMOVE_SELECTIONS = 0, SSO_REMOVE_SPECIFIED = 1, SSO_ADD_SELECTION = 2 };

#define PROVIDER_COUNT SPID_LAST

/* Each provider's name, after its enum name, by ID from 1. */
static const char *const provider_names[PROVIDER_COUNT] = {
    "Sample", "Image Resize", "Convert to PDF", "Convert to JPEG", "Watermark",
    "Dropbox", "Box", "SkyDrive", "Google", "SugarSync", "CloudMe", "FTP", "Amazon S3",
    "YouSendIt", "Azure", "Facebook", "Twitter", "LinkedIn", "Email", "SharePoint",
};

typedef struct options {
    bool set;
    uint16_t *xml;
} options;

typedef struct provider {
    int id, caps;
    uint16_t *name;
    char *profile; /* the signed-in profile, NULL when signed out */
    int last_error_code;
    uint16_t *last_error;
    bool selected;
    options *registered;
} provider;

typedef struct manager {
    provider providers[PROVIDER_COUNT];
    int enum_pos;
    provider *default_storage;
    uint16_t *target;
} manager;

typedef struct shared_item {
    int id;
    uint16_t *name, *link;
} shared_item;

typedef struct shared_list {
    shared_item *items;
    int count;
} shared_list;

typedef int (*is_cancelled_fn)(void *context);

void *CreateWzExtensionsManager(void)
{
    manager *m = calloc(1, sizeof *m);
    for (int i = 0; i < PROVIDER_COUNT; i++) {
        m->providers[i].id = i + 1;
        m->providers[i].caps = i + 1 >= SPID_FIRST_STORAGE ? SPC_STORAGE : SPC_TRANSFORM;
        m->providers[i].name = u8_to_u16(provider_names[i], NULL);
    }
    return m;
}

static void sign_out(provider *p)
{
    free(p->profile);
    p->profile = NULL;
}

void Deinit(manager *m)
{
    if (!m) return;
    for (int i = 0; i < PROVIDER_COUNT; i++) {
        sign_out(&m->providers[i]);
        m->providers[i].selected = false;
        m->providers[i].registered = NULL;
    }
    free(m->target);
    m->target = NULL;
}

void DeleteWzExtensionsManager(manager *m)
{
    if (!m) return;
    Deinit(m);
    for (int i = 0; i < PROVIDER_COUNT; i++) {
        free(m->providers[i].name);
        free(m->providers[i].last_error);
    }
    free(m);
}

/* The settings key is not read: nothing here keeps settings. */
uint32_t Init(manager *m, void *root_key, const uint16_t *wxf_key)
{
    (void)root_key;
    (void)wxf_key;
    return m ? 0 : 1;
}

/* The provider with that ID when it has every capability asked, else NULL. */
static provider *find(manager *m, int spid, int spc)
{
    if (!m || spid < SPID_FIRST || spid > SPID_LAST || spc == 0) return NULL;
    provider *p = &m->providers[spid - 1];
    return (p->caps & spc) == spc ? p : NULL;
}

static bool is_storage(const provider *p)
{
    return p && (p->caps & SPC_STORAGE);
}

/* <root>/<provider name>; free it. */
static char *cloud_folder(const provider *p)
{
    const char *root = getenv("WXF_CLOUD_ROOT"), *home = getenv("HOME");
    char *name = u16_to_u8(p->name), *path;
    size_t len = strlen(name) + strlen(root ? root : home ? home : "") + 16;
    path = malloc(len);
    if (root && *root) snprintf(path, len, "%s/%s", root, name);
    else snprintf(path, len, "%s/.wxfcloud/%s", home ? home : "", name);
    free(name);
    return path;
}

static bool make_folders(char *path)
{
    for (char *s = path + 1; *s; s++) {
        if (*s != '/') continue;
        *s = 0;
        mkdir(path, 0700);
        *s = '/';
    }
    struct stat st;
    return mkdir(path, 0700) == 0 || (stat(path, &st) == 0 && S_ISDIR(st.st_mode));
}

static bool signed_in_as(const provider *p, const uint16_t *profile)
{
    char *name = u16_to_u8(profile);
    bool same = p->profile && name && strcmp(p->profile, name) == 0;
    free(name);
    return same;
}

/* The sign-in service: a storage provider with a non-empty profile name is signed in. */
bool Login(manager *m, provider *p, const uint16_t *profile, void *owner)
{
    (void)owner;
    if (!m || !is_storage(p) || !profile || !*profile) return false;
    char *folder = cloud_folder(p);
    bool made = make_folders(folder);
    free(folder);
    if (!made) return false;
    sign_out(p);
    p->profile = u16_to_u8(profile);
    return true;
}

bool Logout(manager *m, provider *p, const uint16_t *profile, void *owner)
{
    (void)owner;
    if (!m || !p || !signed_in_as(p, profile)) return false;
    sign_out(p);
    return true;
}

bool IsAuthorized(manager *m, provider *p, const uint16_t *profile, void *owner)
{
    (void)owner;
    return m && p && signed_in_as(p, profile);
}

void EnumProvidersReset(manager *m)
{
    if (m) m->enum_pos = 0;
}

provider *EnumStorageProviders(manager *m)
{
    if (!m) return NULL;
    while (m->enum_pos < PROVIDER_COUNT) {
        provider *p = &m->providers[m->enum_pos++];
        if (is_storage(p)) return p;
    }
    return NULL;
}

bool SetDefaultStorageProvider(manager *m, provider *p)
{
    if (!m || !is_storage(p) || p < m->providers || p >= m->providers + PROVIDER_COUNT) return false;
    m->default_storage = p;
    return true;
}

provider *GetDefaultStorageProvider(manager *m)
{
    return m ? m->default_storage : NULL;
}

const uint16_t *GetName(provider *p)
{
    return p ? p->name : NULL;
}

int GetShortDescription(provider *p, int spc, uint16_t *buffer, int *length)
{
    if (!p || !buffer || !length || *length <= 0) return 0;
    const char *cap = spc == SPC_STORAGE ? "storage" : spc == SPC_TRANSFORM ? "transform"
                    : spc == SPC_NOTIFICATION ? "notification" : "none";
    char *name = u16_to_u8(p->name), text[512];
    snprintf(text, sizeof text, "%s: %s", name, cap);
    free(name);
    uint16_t *text16 = u8_to_u16(text, NULL);
    u16_copy(buffer, (size_t)*length, text16);
    free(text16);
    *length = (int)u16len(buffer);
    return *length;
}

uint64_t GetCapabilitiesEx(provider *p)
{
    return is_storage(p) ? CAPEX_CLOUD_SELECTABLE_BY_USER | CAPEX_CLOUD_GET_AVAILABLE_STORAGE : 0;
}

static bool folder_space(const provider *p, uint64_t *free_bytes, uint64_t *total_bytes)
{
    char *folder = cloud_folder(p);
    struct statvfs st;
    bool ok = statvfs(folder, &st) == 0;
    free(folder);
    if (!ok) return false;
    *free_bytes = (uint64_t)st.f_bavail * st.f_frsize;
    if (total_bytes) *total_bytes = (uint64_t)st.f_blocks * st.f_frsize;
    return true;
}

bool GetCloudDiskSpace(provider *p, uint64_t *free_bytes, uint64_t *total_bytes)
{
    return is_storage(p) && p->profile && folder_space(p, free_bytes, total_bytes);
}

uint64_t GetMaxUploadFileSizeEx(provider *p)
{
    uint64_t free_bytes = 0;
    if (is_storage(p)) folder_space(p, &free_bytes, NULL);
    return free_bytes;
}

static void set_error(provider *p, int code, const char *text)
{
    p->last_error_code = code;
    free(p->last_error);
    p->last_error = u8_to_u16(text, NULL);
}

void GetLastErrorOfProvider(provider *p, const uint16_t *file, uint16_t *buffer, int *length)
{
    (void)file;
    if (!p || !buffer || !length || *length <= 0) return;
    u16_copy(buffer, (size_t)*length, p->last_error);
    *length = (int)u16len(buffer);
}

int GetLastErrorCodeOfProvider(provider *p)
{
    return p ? p->last_error_code : 0;
}

shared_list *CreateSharedList(provider *p)
{
    if (!is_storage(p)) return NULL;
    return calloc(1, sizeof(shared_list));
}

static void clear_list(shared_list *list)
{
    for (int i = 0; i < list->count; i++) {
        free(list->items[i].name);
        free(list->items[i].link);
    }
    free(list->items);
    list->items = NULL;
    list->count = 0;
}

void DeleteSharedList(provider *p, shared_list *list)
{
    (void)p;
    if (!list) return;
    clear_list(list);
    free(list);
}

/* The picker window, as a user who picks every file in the provider's folder. */
bool GetSharedListFromOpenPicker(manager *m, provider *p, void *owner, shared_list *list)
{
    (void)owner;
    if (!m || !is_storage(p) || !list) return false;
    if (!p->profile) {
        char *name = u16_to_u8(p->name), text[300];
        snprintf(text, sizeof text, "%s: not signed in", name);
        free(name);
        set_error(p, 1, text);
        return false;
    }
    set_error(p, 0, "");
    clear_list(list);

    char *folder = cloud_folder(p);
    size_t count;
    char **names = list_files(folder, &count);

    list->items = calloc(count ? count : 1, sizeof *list->items);
    for (size_t i = 0; i < count; i++) {
        char *link = malloc(strlen(folder) + strlen(names[i]) + 16);
        sprintf(link, "file://%s/%s", folder, names[i]);
        list->items[i].id = p->id;
        list->items[i].name = u8_to_u16(names[i], NULL);
        list->items[i].link = u8_to_u16(link, NULL);
        free(link);
        free(names[i]);
    }
    list->count = (int)count;
    free(names);
    free(folder);
    return count > 0;
}

/* fileName and shareLink hold 257 and 301 units (WXFLibApi's MAX_FNAME_LEN and MAX_URI_LEN). */
int GetSharedURI(shared_list *list, int idx, uint16_t *file_name, uint16_t *share_link)
{
    if (!list || idx < 0 || idx >= list->count) return SPID_UNKNOWN;
    u16_copy(file_name, 257, list->items[idx].name);
    u16_copy(share_link, 301, list->items[idx].link);
    return list->items[idx].id;
}

provider *GetProviderInstance(manager *m, int spid, int spc)
{
    return find(m, spid, spc);
}

bool IsProviderSupport(manager *m, int spid, int spc)
{
    return find(m, spid, spc) != NULL;
}

/* The renderer behind the icons is not rebuilt: a blank GDI+ bitmap (under Mono an HBITMAP is a
 * GDI+ bitmap), made with libgdiplus. */
void *GetBitmap(provider *p, int spc, int wis)
{
    (void)spc;
    static const int sizes[] = { 16, 20, 24, 32, 32, 40, 48, 64 };
    if (!p || wis < 0 || wis > 7) return NULL;
    void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
    if (!gdiplus) return NULL;
    int (*create)(int, int, int, int, void *, void **) = (int (*)(int, int, int, int, void *, void **))dlsym(gdiplus, "GdipCreateBitmapFromScan0");
    int (*startup)(uintptr_t *, const void *, void *) = (int (*)(uintptr_t *, const void *, void *))dlsym(gdiplus, "GdiplusStartup");
    const int PixelFormat32bppARGB = 0x26200A, GdiplusNotInitialized = 18;
    void *bitmap = NULL;
    int size = sizes[wis];
    if (create(size, size, 0, PixelFormat32bppARGB, NULL, &bitmap) == GdiplusNotInitialized) {
        struct { uint32_t version; void *debug_callback; int suppress_thread, suppress_codecs; } input = { 1, NULL, 0, 0 };
        uintptr_t token;
        if (startup(&token, &input, NULL) == 0)
            create(size, size, 0, PixelFormat32bppARGB, NULL, &bitmap);
    }
    return bitmap;
}

/* The options windows, as a user who accepts the defaults. */
bool ShowProviderOptions(manager *m, int spid, int spc, const uint16_t *hinst_app, void *owner)
{
    (void)hinst_app;
    (void)owner;
    return find(m, spid, spc) != NULL;
}

/* Answers as ShowProviderOptions: the defaults are accepted whether or not the window shows. */
bool ShowProviderOptionsWhenNoOptionsSet(manager *m, int spid, int spc, const uint16_t *hinst_app, void *owner)
{
    return ShowProviderOptions(m, spid, spc, hinst_app, owner);
}

options *CreatePrivateOptionsData(manager *m, int spid, int spc)
{
    return find(m, spid, spc) ? calloc(1, sizeof(options)) : NULL;
}

void DestroyPrivateOptionsData(manager *m, int spid, int spc, options *data)
{
    provider *p = find(m, spid, spc);
    if (p && p->registered == data) p->registered = NULL;
    if (!data) return;
    free(data->xml);
    free(data);
}

bool IsProviderOptionsSetEx(provider *p, options *data)
{
    return p && data && data->set;
}

bool ShowOptionsDialogEx(provider *p, void *owner, int spc, int wpt, options *data)
{
    (void)owner;
    (void)spc;
    (void)wpt;
    if (!p || !data) return false;
    data->set = true;
    return true;
}

/* Shows the options window only while the block holds none; either way it holds them after. */
bool GetConfigurationEx(provider *p, int spc, void *owner, options *data)
{
    return ShowOptionsDialogEx(p, owner, spc, 0, data);
}

void SetXMLConfigurationEx(provider *p, const uint16_t *xml, options *data)
{
    if (!p || !data) return;
    free(data->xml);
    data->xml = u16_dup(xml);
}

void GetXMLConfigurationEx(provider *p, options *data, uint16_t *buffer, int *length)
{
    if (!p || !data || !buffer || !length || *length <= 0) return;
    u16_copy(buffer, (size_t)*length, data->xml);
    *length = (int)u16len(buffer);
}

bool RegisterPrivateOptionsData(manager *m, int spid, int spc, options *data)
{
    provider *p = find(m, spid, spc);
    if (!p || !(p->caps & SPC_TRANSFORM) || !data) return false;
    p->registered = data;
    return true;
}

bool UnregisterPrivateOptionsData(manager *m, int spid, int spc)
{
    provider *p = find(m, spid, spc);
    if (!p || !p->registered) return false;
    p->registered = NULL;
    return true;
}

void SetProviderTarget(manager *m, const uint16_t *target)
{
    if (!m) return;
    free(m->target);
    m->target = u16_dup(target);
}

const uint16_t *GetProviderTarget(manager *m)
{
    return m ? m->target : NULL;
}

bool ProviderAccountLocked(const uint16_t *target, int read_cap)
{
    (void)read_cap;
    char *name = u16_to_u8(target);
    bool known = false;
    for (int i = 0; name && i < PROVIDER_COUNT && !known; i++)
        known = strcasecmp(name, provider_names[i]) == 0;
    free(name);
    return !known;
}

bool SelectProviders(manager *m, int sso, int spid, int spc)
{
    if (!m) return false;
    if (sso == SSO_REMOVE_SELECTIONS) {
        for (int i = 0; i < PROVIDER_COUNT; i++) m->providers[i].selected = false;
        return true;
    }
    provider *p = find(m, spid, spc);
    if (!p || !(p->caps & SPC_TRANSFORM) || (sso != SSO_ADD_SELECTION && sso != SSO_REMOVE_SPECIFIED)) return false;
    p->selected = sso == SSO_ADD_SELECTION;
    return true;
}

/* The transforms render documents and are not rebuilt: each selected provider, in ID order, only
 * asks whether the caller cancelled. */
bool ExecuteTransforms(manager *m, int reset_selections, void *hwnd_parent, const uint16_t *deferred_wipe_folder,
                       int options_flags, is_cancelled_fn is_cancelled, void *context)
{
    (void)hwnd_parent;
    (void)deferred_wipe_folder;
    (void)options_flags;
    if (!m) return false;
    bool completed = true;
    for (int i = 0; i < PROVIDER_COUNT && completed; i++)
        if (m->providers[i].selected && is_cancelled && is_cancelled(context))
            completed = false;
    if (reset_selections)
        for (int i = 0; i < PROVIDER_COUNT; i++) m->providers[i].selected = false;
    return completed;
}
