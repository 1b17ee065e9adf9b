/*
 * Stand-in for the Windows registry functions that WDUtilities.RegistryUtils imports from
 * advapi32.dll (RegOpenKeyEx, RegCreateKeyEx, RegQueryValueEx, RegSetValueEx, RegCloseKey) and
 * shlwapi.dll (SHCopyKey, SHDeleteKey), built as libadvapi32.so and libshlwapi.so so that Mono
 * finds them beside the assembly. Strings come as ANSI (UTF-8 under Mono).
 *
 * Keys are folders and values are files, each holding its type (4 bytes, little-endian) and then
 * its data; a value file is named "@" and the value's name. Every hive has a folder of its own
 * name below $REGISTRY_STANDIN_ROOT, or below $TMPDIR/registry-standin (/tmp when TMPDIR is unset).
 */
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_MORE_DATA 234
#define REG_SZ 1
#define REG_EXPAND_SZ 2
#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2

static const char *hive_names[] = {
    "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS",
    "HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG", "HKEY_DYN_DATA"
};

/* An open key is a heap copy of its folder's path. */
typedef struct { char path[PATH_MAX]; } reg_key;

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int make_dirs(char *path)
{
    for (char *p = path + 1; *p; ++p) {
        if (*p == '/') {
            *p = '\0';
            int failed = !is_dir(path) && mkdir(path, 0700) != 0;
            *p = '/';
            if (failed)
                return -1;
        }
    }
    return (is_dir(path) || mkdir(path, 0700) == 0) ? 0 : -1;
}

/* The predefined hive handles are 0x80000000 and up, sign-extended to the pointer's size. */
static int hive_index(void *hkey)
{
    intptr_t value = (intptr_t)hkey;
    int32_t low = (int32_t)value;
    if (value != (intptr_t)low || (uint32_t)low < 0x80000000u || (uint32_t)low > 0x80000006u)
        return -1;
    return (int)((uint32_t)low - 0x80000000u);
}

/* Folder of hkey's sub key; the folder of a hive is created the first time it is used. */
static int32_t key_path(void *hkey, const char *sub_key, char *out)
{
    int hive = hive_index(hkey);
    if (hive >= 0) {
        const char *root = getenv("REGISTRY_STANDIN_ROOT");
        const char *tmp = getenv("TMPDIR");
        if (root && *root)
            snprintf(out, PATH_MAX, "%s/%s", root, hive_names[hive]);
        else
            snprintf(out, PATH_MAX, "%s/registry-standin/%s", (tmp && *tmp) ? tmp : "/tmp", hive_names[hive]);
        if (make_dirs(out) != 0)
            return ERROR_ACCESS_DENIED;
    } else if (hkey) {
        snprintf(out, PATH_MAX, "%s", ((reg_key *)hkey)->path);
    } else {
        return ERROR_INVALID_HANDLE;
    }
    if (sub_key && *sub_key) {
        size_t length = strlen(out);
        snprintf(out + length, PATH_MAX - length, "/%s", sub_key);
        for (char *p = out + length; *p; ++p)
            if (*p == '\\')
                *p = '/';
    }
    for (size_t length = strlen(out); length > 1 && out[length - 1] == '/'; --length)
        out[length - 1] = '\0';
    return ERROR_SUCCESS;
}

/* Folder of an existing key. */
static int32_t existing_key_path(void *hkey, const char *sub_key, char *out)
{
    int32_t error = key_path(hkey, sub_key, out);
    return (error == ERROR_SUCCESS && !is_dir(out)) ? ERROR_FILE_NOT_FOUND : error;
}

static void value_path(reg_key *key, const char *name, char *out)
{
    snprintf(out, PATH_MAX, "%s/@%s", key->path, name ? name : "");
}

static int32_t open_key(const char *path, void **result)
{
    reg_key *key = malloc(sizeof(reg_key));
    if (!key)
        return ERROR_NOT_ENOUGH_MEMORY;
    snprintf(key->path, PATH_MAX, "%s", path);
    *result = key;
    return ERROR_SUCCESS;
}

int32_t RegOpenKeyEx(void *hkey, const char *sub_key, uint32_t options, int32_t sam, void **result)
{
    char path[PATH_MAX];
    int32_t error = existing_key_path(hkey, sub_key, path);
    *result = NULL;
    return (error == ERROR_SUCCESS) ? open_key(path, result) : error;
}

int32_t RegCreateKeyEx(void *hkey, const char *sub_key, uint32_t reserved, const char *key_class,
                       uint32_t options, int32_t sam, void *security, void **result, uint32_t *disposition)
{
    char path[PATH_MAX];
    int32_t error = key_path(hkey, sub_key, path);
    *result = NULL;
    if (error != ERROR_SUCCESS)
        return error;
    int existed = is_dir(path);
    if (!existed && make_dirs(path) != 0)
        return ERROR_ACCESS_DENIED;
    if (disposition)
        *disposition = existed ? REG_OPENED_EXISTING_KEY : REG_CREATED_NEW_KEY;
    return open_key(path, result);
}

int32_t RegCloseKey(void *hkey)
{
    if (hive_index(hkey) >= 0)
        return ERROR_SUCCESS;
    if (!hkey)
        return ERROR_INVALID_HANDLE;
    free(hkey);
    return ERROR_SUCCESS;
}

/* Gives the type and the size; the data too when a buffer is given. A string whose data lacks
   its terminating NUL gets one, and its size counts it. */
int32_t RegQueryValueEx(void *hkey, const char *name, uint32_t *reserved, uint32_t *type,
                        uint8_t *data, uint32_t *size)
{
    char path[PATH_MAX];
    if (!hkey || hive_index(hkey) >= 0)
        return ERROR_INVALID_HANDLE;
    value_path(hkey, name, path);
    FILE *file = fopen(path, "rb");
    if (!file)
        return ERROR_FILE_NOT_FOUND;
    uint8_t header[4] = { 0 };
    size_t got = fread(header, 1, 4, file);
    fseek(file, 0, SEEK_END);
    long length = ftell(file) - 4;
    uint32_t value_type = header[0] | header[1] << 8 | header[2] << 16 | (uint32_t)header[3] << 24;
    if (got != 4 || length < 0) {
        fclose(file);
        return ERROR_FILE_NOT_FOUND;
    }
    uint8_t *content = malloc(length + 1);
    if (!content) {
        fclose(file);
        return ERROR_NOT_ENOUGH_MEMORY;
    }
    fseek(file, 4, SEEK_SET);
    length = (long)fread(content, 1, length, file);
    fclose(file);

    uint32_t needed = (uint32_t)length;
    if ((value_type == REG_SZ || value_type == REG_EXPAND_SZ) && (length == 0 || content[length - 1] != 0))
        content[needed++] = 0;
    int32_t error = ERROR_SUCCESS;
    if (data) {
        if (!size || *size < needed)
            error = ERROR_MORE_DATA;
        else
            memcpy(data, content, needed);
    }
    free(content);
    if (type)
        *type = value_type;
    if (size)
        *size = needed;
    return error;
}

int32_t RegSetValueEx(void *hkey, const char *name, uint32_t reserved, uint32_t type,
                      const uint8_t *data, uint32_t size)
{
    char path[PATH_MAX];
    if (!hkey || hive_index(hkey) >= 0)
        return ERROR_INVALID_HANDLE;
    value_path(hkey, name, path);
    FILE *file = fopen(path, "wb");
    if (!file)
        return ERROR_ACCESS_DENIED;
    uint8_t header[4] = { type & 0xff, (type >> 8) & 0xff, (type >> 16) & 0xff, type >> 24 };
    int written = fwrite(header, 1, 4, file) == 4 && (size == 0 || fwrite(data, 1, size, file) == size);
    return (fclose(file) == 0 && written) ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}

static int32_t copy_tree(const char *from, const char *to)
{
    DIR *dir = opendir(from);
    if (!dir)
        return ERROR_FILE_NOT_FOUND;
    int32_t error = ERROR_SUCCESS;
    struct dirent *entry;
    while (error == ERROR_SUCCESS && (entry = readdir(dir)) != NULL) {
        if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, ".."))
            continue;
        char source[PATH_MAX], target[PATH_MAX];
        snprintf(source, PATH_MAX, "%s/%s", from, entry->d_name);
        snprintf(target, PATH_MAX, "%s/%s", to, entry->d_name);
        if (is_dir(source)) {
            error = (is_dir(target) || mkdir(target, 0700) == 0) ? copy_tree(source, target) : ERROR_ACCESS_DENIED;
            continue;
        }
        FILE *in = fopen(source, "rb");
        FILE *out = in ? fopen(target, "wb") : NULL;
        char buffer[4096];
        size_t count;
        while (out && (count = fread(buffer, 1, sizeof buffer, in)) > 0)
            fwrite(buffer, 1, count, out);
        if (!out || fclose(out) != 0)
            error = ERROR_ACCESS_DENIED;
        if (in)
            fclose(in);
    }
    closedir(dir);
    return error;
}

/* Copies the values and sub keys of source, or of its sub key, into destination. */
int32_t SHCopyKey(void *source, const char *sub_key, void *destination, uint32_t reserved)
{
    char from[PATH_MAX], to[PATH_MAX];
    int32_t error = existing_key_path(source, sub_key, from);
    if (error == ERROR_SUCCESS)
        error = existing_key_path(destination, NULL, to);
    return (error == ERROR_SUCCESS) ? copy_tree(from, to) : error;
}

static int remove_tree(const char *path)
{
    DIR *dir = opendir(path);
    struct dirent *entry;
    while (dir && (entry = readdir(dir)) != NULL) {
        if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, ".."))
            continue;
        char child[PATH_MAX];
        snprintf(child, PATH_MAX, "%s/%s", path, entry->d_name);
        if (is_dir(child))
            remove_tree(child);
        else
            unlink(child);
    }
    if (dir)
        closedir(dir);
    return rmdir(path);
}

/* Removes the sub key with its values and sub keys. */
int32_t SHDeleteKey(void *hkey, const char *sub_key)
{
    char path[PATH_MAX];
    int32_t error = existing_key_path(hkey, sub_key, path);
    if (error != ERROR_SUCCESS)
        return error;
    return (remove_tree(path) == 0) ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}
