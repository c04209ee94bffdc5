/* Shared helpers of the native stand-ins in stubs/ (not part of any real Windows or vendor
 * library): UTF-16 <-> UTF-8 strings, and reading the HKEY_LOCAL_MACHINE store that Mono keeps
 * on disk. */
#ifndef STUBUTIL_H
#define STUBUTIL_H

#include <stddef.h>
#include <stdint.h>

/* Length in UTF-16 units, without the terminator. */
size_t u16len(const uint16_t *s);
/* New UTF-8 copy of a UTF-16 string (free it); NULL for NULL. */
char *u16_to_u8(const uint16_t *s);
/* New UTF-16 copy of a UTF-8 string (free it); NULL for NULL. *units gets its length if given. */
uint16_t *u8_to_u16(const char *s, size_t *units);
/* New copy of a UTF-16 string (free it); NULL for NULL. */
uint16_t *u16_dup(const uint16_t *s);
/* Copies src into dst, which holds cap units; truncates so the terminator fits. */
void u16_copy(uint16_t *dst, size_t cap, const uint16_t *src);

/* The names of the regular files in folder, sorted by name (free each and the array); *count
 * gets their number, 0 for a missing folder. */
char **list_files(const char *folder, size_t *count);

/* The folder Mono keeps HKLM\subkey in ($MONO_REGISTRY_PATH/LocalMachine, default
 * /etc/mono/registry; key names lower-cased), or NULL when the key does not exist. Free it. */
char *monoreg_key_dir(const char *subkey);
/* The value `name` of the key kept in dir, as UTF-8 text (free it), or NULL when missing.
 * *type gets Mono's type word ("string", "int", ...) when given; a buffer of 16 bytes. */
char *monoreg_value(const char *dir, const char *name, char *type);
/* monoreg_value of HKLM\subkey in one call. */
char *monoreg_read(const char *subkey, const char *name);

#endif
