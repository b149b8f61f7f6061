#!/usr/bin/env python3
"""Stand-in for the tax bureau channel's command (asbc-httpclient.jar, run as config.ini
[CMDEXCUTE] args gives it) together with the channel service behind it, which cannot be had here.

    python3 asbc-httpclient.py BASE64_REQUEST URL

BASE64_REQUEST is the UTF-8 JSON request; the URL's last part names the call. It prints the
answer as the jar does on Windows (one line ending in CRLF):
- .../asbcSer/dldzswj (electronic tax office login): username and password must be given;
  answers code 0000 and glpzhm, a login voucher made for the tax number (nonce + check digits).
- .../asbcSer/queryresult: with a glpzhm made for this tax number, code 0000 and data.body, the
  login's cookies (DZSWJ_TGC computed from tax number and voucher) gzip-compressed in base64,
  inside an XML document, gzip-compressed in base64 again; no glpzhm prints null.
"""
import base64, gzip, hashlib, json, secrets, sys


def zipped(text):
    return base64.b64encode(gzip.compress(text.encode("utf-8"))).decode("ascii")


def check(nsrsbh, nonce):
    return hashlib.md5((nsrsbh + nonce).encode("utf-8")).hexdigest()[:8]


def dldzswj(req):
    identity, nsrsbh = req.get("identityData", {}), req.get("bizData", {}).get("nsrsbh", "")
    if not identity.get("username") or not identity.get("password") or not nsrsbh:
        return {"code": "1001", "message": "用户名、密码或纳税人识别号为空，登录失败"}
    nonce = secrets.token_hex(8)
    return {"code": "0000", "message": "登录成功", "glpzhm": nonce + check(nsrsbh, nonce)}


def queryresult(req):
    glpzhm, nsrsbh = req.get("glpzhm"), req.get("nsrsbh", "")
    if not glpzhm:
        return None
    if glpzhm[16:] != check(nsrsbh, glpzhm[:16]):
        return {"code": "1002", "message": "关联凭证号码%s无效" % glpzhm}
    tgc = "TGC-" + hashlib.md5((nsrsbh + glpzhm).encode("utf-8")).hexdigest()[:20]
    cookie = "DZSWJ_TGC=%s; nsrsbh=%s" % (tgc, nsrsbh)
    xml = '<?xml version="1.0" encoding="UTF-8"?><cookies>%s</cookies>' % zipped(cookie)
    return {"code": "0000", "message": "成功", "data": {"body": zipped(xml)}}


def main():
    req = json.loads(base64.b64decode(sys.argv[1]).decode("utf-8"))
    call = sys.argv[2].rstrip("/").rsplit("/", 1)[-1]
    answer = {"dldzswj": dldzswj, "queryresult": queryresult}[call](req)
    sys.stdout.buffer.write((json.dumps(answer, ensure_ascii=False) + "\r\n").encode("utf-8"))


if __name__ == "__main__":
    main()
