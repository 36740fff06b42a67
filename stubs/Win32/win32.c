/* Stand-in for the Windows host, used only off Windows (under Mono): the Advapi32
   registry reads RegOpenKeyExA, RegQueryValueExA and RegCloseKey, and kernel32's
   MoveFileEx. The registry is Mono's own store, the one Microsoft.Win32.Registry writes:
   <store>/<Hive>/<key folders, matched case-insensitively>/values.xml, where <store> is
   $MONO_REGISTRY_PATH or /etc/mono/registry, and ~/.mono/registry for CurrentUser. */
#define _GNU_SOURCE /* asprintf */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234

#define REG_SZ 1
#define REG_EXPAND_SZ 2
#define REG_BINARY 3
#define REG_DWORD 4
#define REG_MULTI_SZ 7
#define REG_QWORD 11

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* The folder of a root key, as Mono lays them out; NULL if hkey is not a root. */
static char *root_dir(uintptr_t hkey)
{
    static const char *hives[] = { "ClassesRoot", "CurrentUser", "LocalMachine", "Users", NULL, "CurrentConfig" };
    const char *store = getenv("MONO_REGISTRY_PATH"), *home;
    char *dir;

    if (hkey < 0x80000000u || hkey > 0x80000005u || !hives[hkey - 0x80000000u])
        return NULL;
    if (hkey == 0x80000001u) {
        struct passwd *pw;
        home = getenv("HOME");
        if (!home || !*home)
            home = (pw = getpwuid(getuid())) ? pw->pw_dir : "/";
        if (asprintf(&dir, "%s/.mono/registry/CurrentUser", home) < 0)
            return NULL;
        return dir;
    }
    if (asprintf(&dir, "%s/%s", store && *store ? store : "/etc/mono/registry", hives[hkey - 0x80000000u]) < 0)
        return NULL;
    return dir;
}

/* A handle is a root key or a malloc'd folder path returned by RegOpenKeyExA. */
static char *key_dir(uintptr_t hkey)
{
    if (hkey >= 0x80000000u && hkey <= 0x80000006u)
        return root_dir(hkey);
    return hkey ? strdup((const char *)hkey) : NULL;
}

/* dir + "/" + the sub-folder whose name equals name, ignoring case; NULL if none. */
static char *child_dir(const char *dir, const char *name)
{
    char *path;
    DIR *d;
    struct dirent *e;

    if (asprintf(&path, "%s/%s", dir, name) < 0)
        return NULL;
    if (is_dir(path))
        return path;
    free(path);
    if (!(d = opendir(dir)))
        return NULL;
    path = NULL;
    while (!path && (e = readdir(d))) {
        if (strcasecmp(e->d_name, name) == 0 && asprintf(&path, "%s/%s", dir, e->d_name) >= 0 && !is_dir(path)) {
            free(path);
            path = NULL;
        }
    }
    closedir(d);
    return path;
}

uint32_t RegOpenKeyExA(uintptr_t hKey, const char *lpSubKey, uint32_t ulOptions, int32_t samDesired, uintptr_t *phkResult)
{
    char *dir = key_dir(hKey), *sub, *name, *next;

    (void)ulOptions; (void)samDesired; /* KEY_WOW64_64KEY and the access rights mean nothing here */
    if (!phkResult)
        return ERROR_INVALID_PARAMETER;
    *phkResult = 0;
    if (!dir) {
        errno = ERROR_INVALID_HANDLE;
        return ERROR_INVALID_HANDLE;
    }
    sub = strdup(lpSubKey ? lpSubKey : "");
    for (name = strtok(sub, "\\/"); name && dir; name = strtok(NULL, "\\/")) {
        next = child_dir(dir, name);
        free(dir);
        dir = next;
    }
    free(sub);
    if (!dir) {
        errno = ERROR_FILE_NOT_FOUND;
        return ERROR_FILE_NOT_FOUND;
    }
    *phkResult = (uintptr_t)dir;
    return ERROR_SUCCESS;
}

uint32_t RegCloseKey(uintptr_t hKey)
{
    if (hKey < 0x80000000u || hKey > 0x80000006u)
        free((void *)hKey);
    return ERROR_SUCCESS;
}

/* Decodes the XML text s..end (entities &amp; &lt; &gt; &quot; &apos; &#N; &#xN;) into out,
   which must have room for end - s bytes; returns the length written. */
static size_t xml_text(const char *s, const char *end, char *out)
{
    static const char *names[] = { "amp;&", "lt;<", "gt;>", "quot;\"", "apos;'" };
    char *o = out;
    size_t i, n;

    while (s < end) {
        if (*s != '&') {
            *o++ = *s++;
            continue;
        }
        for (i = 0; i < 5; i++) {
            n = strlen(names[i]) - 1;
            if ((size_t)(end - s - 1) >= n && strncmp(s + 1, names[i], n) == 0)
                break;
        }
        if (i < 5) {
            *o++ = names[i][n];
            s += n + 1;
        } else if (s[1] == '#') {
            char *stop;
            unsigned long c = s[2] == 'x' ? strtoul(s + 3, &stop, 16) : strtoul(s + 2, &stop, 10);
            if (c < 0x80) *o++ = (char)c;
            else if (c < 0x800) { *o++ = (char)(0xC0 | c >> 6); *o++ = (char)(0x80 | (c & 0x3F)); }
            else if (c < 0x10000) { *o++ = (char)(0xE0 | c >> 12); *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
            else { *o++ = (char)(0xF0 | c >> 18); *o++ = (char)(0x80 | (c >> 12 & 0x3F)); *o++ = (char)(0x80 | (c >> 6 & 0x3F)); *o++ = (char)(0x80 | (c & 0x3F)); }
            s = *stop == ';' ? stop + 1 : stop;
        } else {
            *o++ = *s++;
        }
    }
    return (size_t)(o - out);
}

static size_t base64(const char *s, const char *end, unsigned char *out)
{
    static const char digits[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    unsigned long bits = 0;
    int nbits = 0;
    size_t n = 0;
    const char *p;

    for (; s < end && *s != '='; s++) {
        if (!(p = strchr(digits, *s)) || !*s)
            continue; /* white space */
        bits = bits << 6 | (unsigned long)(p - digits);
        if ((nbits += 6) >= 8) {
            nbits -= 8;
            out[n++] = (unsigned char)(bits >> nbits);
        }
    }
    return n;
}

/* Reads attribute attr of the tag starting at tag (up to its '>'), decoded, malloc'd; NULL if absent. */
static char *xml_attr(const char *tag, const char *attr)
{
    const char *p = tag, *gt = strchr(tag, '>'), *q;
    size_t n = strlen(attr);
    char *v;

    while (gt && (p = strstr(p, attr)) && p < gt) {
        q = p + n;
        while (isspace((unsigned char)*q)) q++;
        if (isspace((unsigned char)p[-1]) && *q == '=') {
            do q++; while (isspace((unsigned char)*q));
            if ((*q == '"' || *q == '\'') && (p = strchr(q + 1, *q)) && (v = malloc((size_t)(p - q)))) {
                v[xml_text(q + 1, p, v)] = 0;
                return v;
            }
            return NULL;
        }
        p = q;
    }
    return NULL;
}

/* Finds value `name` (ignoring case) in the values.xml text xml; fills its type, and its data in
   Windows layout in a malloc'd *data of *size bytes. Returns an error code. */
static uint32_t find_value(const char *xml, const char *name, uint32_t *type, unsigned char **data, size_t *size)
{
    const char *p, *start, *end, *s, *e;
    char *vname, *vtype;
    unsigned char *d;
    size_t n;

    for (p = xml; (p = strstr(p, "<value")); p += 6) {
        if (!isspace((unsigned char)p[6]) || !(vname = xml_attr(p, "name")))
            continue;
        if (strcasecmp(vname, name) != 0) {
            free(vname);
            continue;
        }
        free(vname);
        vtype = xml_attr(p, "type");
        start = strchr(p, '>');
        if (!vtype || !start)
            return free(vtype), ERROR_FILE_NOT_FOUND;
        if (start[-1] == '/')
            end = ++start;
        else if (!(end = strstr(++start, "</value>")))
            end = start + strlen(start);
        /* Every layout below fits in (text length + 9) bytes. */
        if (!(d = calloc((size_t)(end - start) + 9, 1)))
            return free(vtype), ERROR_NOT_ENOUGH_MEMORY;
        n = 0;
        if (strcmp(vtype, "int") == 0 || strcmp(vtype, "qword") == 0) {
            int64_t v = strtoll(start, NULL, 10);
            int i, len = vtype[0] == 'i' ? 4 : 8;
            for (i = 0; i < len; i++)
                d[n++] = (unsigned char)((uint64_t)v >> (8 * i));
            *type = len == 4 ? REG_DWORD : REG_QWORD;
        } else if (strcmp(vtype, "bytearray") == 0) {
            n = base64(start, end, d);
            *type = REG_BINARY;
        } else if (strcmp(vtype, "string-array") == 0) {
            for (s = start; (s = strstr(s, "<string")) && s < end; s = e) {
                if (!(e = strchr(s, '>')))
                    break;
                if (e[-1] != '/') {
                    s = e + 1;
                    if (!(e = strstr(s, "</string>")))
                        break;
                    n += xml_text(s, e, (char *)d + n);
                }
                d[n++] = 0;
            }
            d[n++] = 0;
            *type = REG_MULTI_SZ;
        } else { /* "string", "expand" */
            n = xml_text(start, end, (char *)d) + 1;
            *type = strcmp(vtype, "expand") == 0 ? REG_EXPAND_SZ : REG_SZ;
        }
        free(vtype);
        *data = d;
        *size = n;
        return ERROR_SUCCESS;
    }
    return ERROR_FILE_NOT_FOUND;
}

uint32_t RegQueryValueExA(uintptr_t hKey, const char *lpValueName, uint32_t lpReserved, uint32_t *lpType, unsigned char *lpData, int32_t *lpcbData)
{
    char *dir = key_dir(hKey), *path = NULL, *xml = NULL;
    unsigned char *data = NULL;
    uint32_t type = 0, rc = ERROR_FILE_NOT_FOUND;
    size_t size = 0;
    long len;
    FILE *f;

    (void)lpReserved;
    if (!dir)
        return ERROR_INVALID_HANDLE;
    if (lpData && !lpcbData)
        return free(dir), ERROR_INVALID_PARAMETER;
    if (asprintf(&path, "%s/values.xml", dir) >= 0 && (f = fopen(path, "rb"))) {
        if (fseek(f, 0, SEEK_END) == 0 && (len = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0
            && (xml = calloc((size_t)len + 1, 1)) && fread(xml, 1, (size_t)len, f) == (size_t)len)
            rc = find_value(xml, lpValueName ? lpValueName : "", &type, &data, &size);
        fclose(f);
    }
    if (rc == ERROR_SUCCESS) {
        if (lpType)
            *lpType = type;
        if (lpData && (size_t)*lpcbData < size)
            rc = ERROR_MORE_DATA;
        else if (lpData)
            memcpy(lpData, data, size);
        if (lpcbData)
            *lpcbData = (int32_t)size;
    }
    free(data);
    free(xml);
    free(path);
    free(dir);
    return rc;
}

/* Windows paths may come with '\\': use '/' when the path as given does not exist. */
static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    if (p && access(p, F_OK) != 0)
        for (c = p; *c; c++)
            if (*c == '\\')
                *c = '/';
    return p;
}

#define MOVEFILE_REPLACE_EXISTING 1

int32_t MoveFileEx(const char *lpExistingFileName, const char *lpNewFileName, int32_t dwFlags)
{
    char *from, *to;
    int ok;

    if (!lpExistingFileName || !lpNewFileName)
        return 0;
    from = unix_path(lpExistingFileName);
    to = unix_path(lpNewFileName);
    if (!from || !to)
        ok = 0;
    else if (!(dwFlags & MOVEFILE_REPLACE_EXISTING) && access(to, F_OK) == 0)
        ok = (errno = EEXIST, 0);
    else
        ok = rename(from, to) == 0;
    free(from);
    free(to);
    return ok;
}
