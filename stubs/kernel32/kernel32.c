/*
 * Stand-in for the parts of Windows' kernel32.dll that the programs call and Mono lacks:
 * the INI profile API (GetPrivateProfileString, GetPrivateProfileInt, WritePrivateProfileString).
 * Strings arrive as UTF-8 (Mono's marshalling of CharSet.Ansi); INI files are read and written
 * as they are on disk. Section and key names compare without case, as on Windows; backslashes
 * in file names are taken as '/'.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char *data; size_t len; } text;

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

static int read_file(const char *path, text *t)
{
    char *p = unix_path(path);
    FILE *f = fopen(p, "rb");
    long n;
    free(p);
    t->data = NULL; t->len = 0;
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    t->data = malloc(n + 1);
    t->len = fread(t->data, 1, n, f);
    t->data[t->len] = 0;
    fclose(f);
    return 1;
}

/* Trims blanks at both ends of [*s, *e). */
static void trim(const char **s, const char **e)
{
    while (*s < *e && isspace((unsigned char)**s)) (*s)++;
    while (*e > *s && isspace((unsigned char)(*e)[-1])) (*e)--;
}

static int same(const char *s, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - s) == n && strncasecmp(s, name, n) == 0;
}

/* Walks the lines of t; for the line holding key in section (or the section header when key is
 * NULL) it sets the line's bounds and the value's bounds and returns 1. Otherwise it returns 0,
 * leaving *end_of_section after the section's last line when the section exists (else NULL). */
static int find(const text *t, const char *section, const char *key,
                const char **line, const char **line_end,
                const char **val, const char **val_end, const char **end_of_section)
{
    const char *p = t->data, *end = t->data + t->len;
    int in_section = 0, header = 0;
    *end_of_section = NULL;
    while (p && p < end) {
        const char *nl = memchr(p, '\n', end - p);
        const char *next = nl ? nl + 1 : end;
        const char *s = p, *e = nl ? nl : end;
        trim(&s, &e);
        if (s < e && *s == '[') {
            const char *close = memchr(s, ']', e - s);
            const char *ns = s + 1, *ne = close ? close : e;
            trim(&ns, &ne);
            in_section = same(ns, ne, section);
            if (in_section && !header) {
                *end_of_section = next;
                if (!key) {
                    *line = p; *line_end = next;
                    header = 1;
                }
            }
        } else if (in_section) {
            const char *eq = s < e ? memchr(s, '=', (size_t)(e - s)) : NULL;
            if (s < e && *s != ';') *end_of_section = next;
            if (eq && key) {
                const char *ks = s, *ke = eq, *vs = eq + 1, *ve = e;
                trim(&ks, &ke);
                trim(&vs, &ve);
                if (same(ks, ke, key)) {
                    if (ve - vs >= 2 && (*vs == '"' || *vs == '\'') && ve[-1] == *vs) { vs++; ve--; }
                    *line = p; *line_end = next; *val = vs; *val_end = ve;
                    return 1;
                }
            }
        }
        p = next;
    }
    return header;
}

/* Copies n bytes into buf of size chars, cut at a UTF-8 character boundary; returns the length. */
static int copy_out(char *buf, int size, const char *s, size_t n)
{
    if (!buf || size <= 0) return 0;
    if (n > (size_t)(size - 1)) {
        n = size - 1;
        while (n > 0 && ((unsigned char)s[n] & 0xC0) == 0x80) n--;
    }
    memcpy(buf, s, n);
    buf[n] = 0;
    return (int)n;
}

int GetPrivateProfileString(const char *app, const char *key, const char *def,
                            char *buf, int size, const char *file)
{
    text t;
    const char *line, *line_end, *v, *ve, *eos;
    int n;
    if (app && key && file && read_file(file, &t)) {
        if (find(&t, app, key, &line, &line_end, &v, &ve, &eos)) {
            n = copy_out(buf, size, v, ve - v);
            free(t.data);
            return n;
        }
        free(t.data);
    }
    if (!def) def = "";
    v = def; ve = def + strlen(def);
    while (ve > v && ve[-1] == ' ') ve--;
    return copy_out(buf, size, v, ve - v);
}

int GetPrivateProfileInt(const char *app, const char *key, int def, const char *file)
{
    char buf[64];
    if (GetPrivateProfileString(app, key, "", buf, sizeof buf, file) == 0) return def;
    return (int)strtol(buf, NULL, 10);
}

int WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
    text t;
    const char *line = NULL, *line_end = NULL, *v, *ve, *eos;
    const char *head_end, *tail;
    char *path, *insert = NULL;
    FILE *f;
    int found, ok;
    if (!app || !file) return 0;
    read_file(file, &t);
    if (!t.data) { t.data = strdup(""); t.len = 0; }
    found = find(&t, app, key, &line, &line_end, &v, &ve, &eos);
    if (!key) {                       /* delete the section: from its header to its last line */
        if (!found) { free(t.data); return 1; }
        head_end = line; tail = eos;
    } else if (found) {               /* replace or delete the key's line */
        head_end = line; tail = line_end;
        if (value) {
            insert = malloc(strlen(key) + strlen(value) + 4);
            sprintf(insert, "%s=%s\n", key, value);
        }
    } else if (!value) {
        free(t.data); return 1;
    } else if (eos) {                 /* new key at the end of its section */
        head_end = tail = eos;
        insert = malloc(strlen(key) + strlen(value) + 4);
        sprintf(insert, "%s%s=%s\n", eos > t.data && eos[-1] != '\n' ? "\n" : "", key, value);
    } else {                          /* new section at the end of the file */
        head_end = tail = t.data + t.len;
        insert = malloc(strlen(app) + strlen(key) + strlen(value) + 8);
        sprintf(insert, "%s[%s]\n%s=%s\n", t.len && t.data[t.len - 1] != '\n' ? "\n" : "", app, key, value);
    }
    path = unix_path(file);
    f = fopen(path, "wb");
    free(path);
    ok = f != NULL;
    if (f) {
        fwrite(t.data, 1, head_end - t.data, f);
        if (insert) fputs(insert, f);
        fwrite(tail, 1, t.data + t.len - tail, f);
        ok = fclose(f) == 0;
    }
    free(insert);
    free(t.data);
    return ok;
}

/* Memory calls of 001's HttpClient: RtlMoveMemory (CopyMemory) copies, LocalFree frees a block
 * that a native stand-in allocated with malloc (e.g. the parsed URL of stubs/SocketTools10). */
void RtlMoveMemory(void *dst, const void *src, size_t len)
{
    memmove(dst, src, len);
}

void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}

/*
 * LoadLibrary, GetProcAddress, FreeLibrary: dlopen, dlsym and dlclose behind small handles (1, 2,
 * ...), since callers keep the module handle in an int. A Windows name such as ".\Name.dll" that
 * does not load as it is loads as "./libName.so", the name the native stand-ins are built under.
 */
#include <dlfcn.h>

static void *modules[64];

int LoadLibrary(const char *file)
{
    char *p, *alt, *name;
    void *h;
    size_t n;
    int i;
    if (!file) return 0;
    p = unix_path(file);
    h = dlopen(p, RTLD_NOW);
    n = strlen(p);
    if (!h && n > 4 && strcasecmp(p + n - 4, ".dll") == 0) {
        name = strrchr(p, '/') ? strrchr(p, '/') + 1 : p;
        alt = malloc(n + 4);
        sprintf(alt, "%.*slib%.*s.so", (int)(name - p), p, (int)(p + n - 4 - name), name);
        h = dlopen(alt, RTLD_NOW);
        free(alt);
    }
    free(p);
    if (!h) return 0;
    for (i = 0; i < 64; i++)
        if (!modules[i]) { modules[i] = h; return i + 1; }
    dlclose(h);
    return 0;
}

void *GetProcAddress(int module, const char *proc)
{
    if (module < 1 || module > 64 || !modules[module - 1] || !proc) return NULL;
    return dlsym(modules[module - 1], proc);
}

int FreeLibrary(int module)
{
    if (module < 1 || module > 64 || !modules[module - 1]) return 0;
    dlclose(modules[module - 1]);
    modules[module - 1] = NULL;
    return 1;
}

/*
 * SetLocalTime (006_DALREMEX's licence date): this machine's clock is never changed; it answers
 * FALSE, as Windows does for a caller without the right to set the time.
 */
typedef struct { unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;

int SetLocalTime(const SYSTEMTIME *time)
{
    (void)time;
    return 0;
}
