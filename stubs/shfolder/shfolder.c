/*
 * Stand-in for Windows' shfolder.dll: SHGetFolderPath for the desktop folders the programs ask
 * for, as folders of this machine that exist (made when missing, as Windows always has them):
 * CSIDL_DESKTOPDIRECTORY is $XDG_DESKTOP_DIR or $HOME/Desktop, CSIDL_COMMON_DESKTOPDIRECTORY
 * (all users) is $PUBLIC/Desktop as on Windows, /tmp/Public/Desktop when PUBLIC is not set.
 * Paths are UTF-8 (Mono's marshalling of the StringBuilder); other CSIDLs give E_INVALIDARG.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define MAX_PATH 260
#define CSIDL_DESKTOPDIRECTORY 0x10
#define CSIDL_COMMON_DESKTOPDIRECTORY 0x19
#define E_INVALIDARG ((int)0x80070057)
#define E_FAIL ((int)0x80004005)

int SHGetFolderPath(void *hwnd, int csidl, void *token, int flags, char *path)
{
    char dir[4096];
    const char *env;
    struct stat st;
    char *p;
    path[0] = 0;
    switch (csidl & 0xff) {           /* the high bits are flags such as CSIDL_FLAG_CREATE */
    case CSIDL_DESKTOPDIRECTORY:
        env = getenv("XDG_DESKTOP_DIR");
        if (env && *env) snprintf(dir, sizeof dir, "%s", env);
        else snprintf(dir, sizeof dir, "%s/Desktop", getenv("HOME") ? getenv("HOME") : "");
        break;
    case CSIDL_COMMON_DESKTOPDIRECTORY:
        env = getenv("PUBLIC");
        snprintf(dir, sizeof dir, "%s/Desktop", env && *env ? env : "/tmp/Public");
        break;
    default:
        return E_INVALIDARG;
    }
    for (p = dir + 1; ; p++) {        /* mkdir -p */
        if (*p == '/' || !*p) {
            char c = *p;
            *p = 0;
            mkdir(dir, 0777);
            *p = c;
            if (!c) break;
        }
    }
    if (stat(dir, &st) != 0 || !S_ISDIR(st.st_mode) || strlen(dir) >= MAX_PATH) return E_FAIL;
    strcpy(path, dir);
    return 0;
}
