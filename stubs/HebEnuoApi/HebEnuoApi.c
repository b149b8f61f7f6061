/*
 * Stand-in for the tax bureau's native library GXRZ\HebEnuoApi.dll (Hebei platform), which
 * cannot be had. Entry point: hebEnuoApi_get985689fk3Ku(json) takes {"taxcode":…,"logintoken":…}
 * (UTF-8, as Mono marshals strings), computes a header value from the two (FNV-1a 64 of
 * "taxcode|logintoken", 16 hex digits) and writes {"succ":"true","v":"…"} without a newline to
 * GXRZ/HebEnuoApi2.txt in the application's folder: the folder this library was loaded from,
 * which the build puts beside the assembly. Returns "1" when the file was written; "0" when the
 * argument holds no taxcode or logintoken string, or the file cannot be written. An empty taxcode
 * or logintoken gives {"succ":"false","msg":…}.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* The folder this library was loaded from, with a trailing '/' (empty when unknown). */
static void base_dir(char *dir, size_t size)
{
    Dl_info info;
    const char *slash;
    dir[0] = 0;
    if (!dladdr((void *)base_dir, &info) || !info.dli_fname) return;
    slash = strrchr(info.dli_fname, '/');
    if (slash && (size_t)(slash - info.dli_fname + 1) < size) {
        memcpy(dir, info.dli_fname, slash - info.dli_fname + 1);
        dir[slash - info.dli_fname + 1] = 0;
    }
}

/* Writes text (no newline) to name in the folder sub under the base folder, made if needed. */
static int write_result(const char *sub, const char *name, const char *text)
{
    char path[4096];
    FILE *f;
    base_dir(path, sizeof path);
    if (sub) {
        strncat(path, sub, sizeof path - strlen(path) - 1);
        mkdir(path, 0755);
        strncat(path, "/", sizeof path - strlen(path) - 1);
    }
    strncat(path, name, sizeof path - strlen(path) - 1);
    f = fopen(path, "wb");
    if (!f) return 0;
    fputs(text, f);
    return fclose(f) == 0;
}

/* The string value of "key" in the JSON object json, unescaped, malloc'd; NULL when the key is
 * missing or its value is not a string. A backslash keeps the character after it. */
static char *json_string(const char *json, const char *key)
{
    char pattern[64];
    const char *p;
    char *out, *o;
    snprintf(pattern, sizeof pattern, "\"%s\"", key);
    p = json ? strstr(json, pattern) : NULL;
    if (!p) return NULL;
    p += strlen(pattern);
    while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n' || *p == ':') p++;
    if (*p++ != '"') return NULL;
    o = out = malloc(strlen(p) + 1);
    while (*p && *p != '"') {
        if (*p == '\\' && p[1]) p++;
        *o++ = *p++;
    }
    *o = 0;
    return out;
}

static unsigned long long fnv1a(unsigned long long h, const char *s)
{
    for (; *s; s++) h = (h ^ (unsigned char)*s) * 1099511628211ULL;
    return h;
}

const char *hebEnuoApi_get985689fk3Ku(const char *json)
{
    char *taxcode = json_string(json, "taxcode");
    char *logintoken = json_string(json, "logintoken");
    char result[128];
    int ok = 0;
    if (taxcode && logintoken) {
        if (!*taxcode || !*logintoken) {
            snprintf(result, sizeof result, "{\"succ\":\"false\",\"msg\":\"taxcode或logintoken为空\"}");
        } else {
            unsigned long long h = fnv1a(fnv1a(fnv1a(14695981039346656037ULL, taxcode), "|"), logintoken);
            snprintf(result, sizeof result, "{\"succ\":\"true\",\"v\":\"%016llX\"}", h);
        }
        ok = write_result("GXRZ", "HebEnuoApi2.txt", result);
    }
    free(taxcode);
    free(logintoken);
    return ok ? "1" : "0";
}

/* hebEnuoApi_getCookiesInfo(json), for 006's NokeyLogin_hebei: takes {"taxcode":…,"username":…,
 * "password":…}, logs in to the electronic tax office in the stand-in's way (all three given) and
 * writes the login's cookies, {"data":{"content":{"cookiesMap":{"DZSWJ_TGC":"TGC-…"}}}} with the
 * ticket computed from the three (FNV-1a 64), to HebEnuoApi.txt in the application's folder.
 * Returns "0" when written; "1" when a value is missing or empty (the login is refused), "2" when
 * the file cannot be written. */
const char *hebEnuoApi_getCookiesInfo(const char *json)
{
    char *taxcode = json_string(json, "taxcode");
    char *username = json_string(json, "username");
    char *password = json_string(json, "password");
    char result[160];
    const char *ret = "1";
    if (taxcode && username && password && *taxcode && *username && *password) {
        unsigned long long h = fnv1a(fnv1a(fnv1a(fnv1a(fnv1a(14695981039346656037ULL, taxcode), "|"), username), "|"), password);
        snprintf(result, sizeof result, "{\"data\":{\"content\":{\"cookiesMap\":{\"DZSWJ_TGC\":\"TGC-%016llX\"}}}}", h);
        ret = write_result(NULL, "HebEnuoApi.txt", result) ? "0" : "2";
    }
    free(taxcode);
    free(username);
    free(password);
    return ret;
}
