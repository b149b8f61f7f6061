/*
 * Stand-in for the licence DLL of the deduction-platform client (006_DALREMEX, ZcmQuery.dll):
 * ZcQueryJc (registration-code / server-date query) and DecryptSQ (licence-file decryption).
 * It always refuses: ZcQueryJc answers non-zero with a refusal naming the tax number asked for,
 * and DecryptSQ yields nothing. No key, code or date ever comes out of it.
 */
#include <stdio.h>

int ZcQueryJc(const char *nsrsbh, const char *type, char *rtn)
{
    sprintf(rtn, "未授权：税号%.40s没有有效的注册码（类型%.4s），请联系服务单位授权",
            nsrsbh && *nsrsbh ? nsrsbh : "(空)", type && *type ? type : "--");
    return -1;
}

int DecryptSQ(const char *miwen, char *rtn)
{
    (void)miwen;
    rtn[0] = '\0';
    return -1;
}
