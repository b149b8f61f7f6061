/*
 * Stand-in for RZ_InterFace.dll, the Baiwang data-file decryption library, loaded by
 * LoadLibrary(".\RZ_InterFace.dll") from the working directory. BaseLinkFunc("BWJM", path,
 * version, isInit, deviceNo, ...) reads the .dat file named by path and writes its decrypted
 * copy to BWDB\<first day of this month, yyyyMMdd>_<file name>, where the program's
 * RegistryKeyHelper looks for it. No cipher is to be had here, so only files that are already
 * plain SQLite databases "decrypt" (byte for byte); any other file is refused as the real library
 * refuses a file it cannot decrypt. With isInit "0" an existing copy is kept.
 *
 * The arguments arrive as NUL-terminated strings (UTF-8 under Mono); out1, out2 and out3 are
 * writable buffers of OUT_SIZE bytes that the caller provides.
 * Returns 1 and a message in out2 (UTF-8) when it decrypted or kept a copy; -1 for another
 * command, -2 when the file cannot be read, -3 when it is not a database, -4 when the copy cannot
 * be written.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define OUT_SIZE 500

static char *message(char *out, const char *fmt, const char *a, long n)
{
    snprintf(out, OUT_SIZE, fmt, a, n);
    return out;
}

int BaseLinkFunc(int hModule, const char *in01, const char *in02, const char *in03, const char *in04,
                 const char *in05, const char *in06, const char *in07, const char *in08,
                 const char *in09, const char *in10, char *out1, char *out2, char *out3)
{
    char path[261], dest[400], head[16];
    const char *name;
    size_t n = 0, len;
    long size = 0;
    time_t now = time(NULL);
    struct stat st;
    FILE *in, *out;
    char buf[8192];
    *out1 = *out3 = 0;
    if (!in01 || strcmp(in01, "BWJM") != 0) {
        snprintf(out2, OUT_SIZE, "不支持的命令");
        return -1;
    }
    while (in02 && n < sizeof path - 1 && in02[n]) {
        path[n] = in02[n] == '\\' ? '/' : in02[n];
        n++;
    }
    path[n] = 0;
    if (n < 4 || strncasecmp(path + n - 4, ".dat", 4) != 0 || !(in = fopen(path, "rb"))) {
        message(out2, "数据文件[%s]不存在或无法读取", path, 0);
        return -2;
    }
    if (fread(head, 1, 16, in) != 16 || memcmp(head, "SQLite format 3", 16) != 0) {
        fclose(in);
        message(out2, "数据文件[%s]无法解密", path, 0);
        return -3;
    }
    name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    len = strftime(dest, sizeof dest, "BWDB/%Y%m01_", localtime(&now));
    snprintf(dest + len, sizeof dest - len, "%s", name);
    if (in04 && in04[0] == '0' && stat(dest, &st) == 0) {
        fclose(in);
        dest[4] = '\\';
        message(out2, "已有解密文件%s，%ld字节，未重新解密", dest, (long)st.st_size);
        return 1;
    }
    mkdir("BWDB", 0777);
    if (!(out = fopen(dest, "wb"))) {
        fclose(in);
        message(out2, "无法写入%s", dest, 0);
        return -4;
    }
    fseek(in, 0, SEEK_SET);
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) {
        fwrite(buf, 1, n, out);
        size += (long)n;
    }
    fclose(in);
    if (fclose(out) != 0) {
        message(out2, "无法写入%s", dest, 0);
        return -4;
    }
    dest[4] = '\\';
    message(out2, "解密成功：%s，%ld字节", dest, size);
    return 1;
}
