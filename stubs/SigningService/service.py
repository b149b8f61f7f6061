#!/usr/bin/env python3
"""Stand-in for the key's local signing service at https://127.0.0.1:28000/api/* (the service that
reaches the USB key for apiCrypt), which cannot be had here.

    python3 service.py PORT KEY_FILE      (apiCrypt calls port 28000)

HTTPS with a certificate for 127.0.0.1 made at start with the openssl command. The key is
KEY_FILE, read at each call ("plugged in" while it exists), lines name=value: nsrsbh (the
certificate's tax number), pin, and alg (0 an RSA key, reached as provider type 1; 1 an SM2 key,
reached as provider type 2050 in //SM2/SM2CONTAINER0002). Form posts answered in JSON
{code, msg, …}: getVersion; verifyPin; readCertInfo (certInfoNo 71, the tax number);
clientHello ("nsrsbh:random"); clientAuth (md5 hex of serverHello + ":" + nsrsbh) and signData
(md5 hex of data + ":" + nsrsbh) with the PIN, as the COM control's stand-in computes them
(stubs/CryptCtl). Codes: 0 success, 1168 no key, 1326 wrong PIN, 87 a bad argument.
The first line printed is the service's base URL.
"""
import hashlib, json, os, secrets, shutil, ssl, subprocess, sys, tempfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl

VERSION = "1.0.0"


class Refuse(Exception):
    pass


def md5(text):
    return hashlib.md5(text.encode("utf-8")).hexdigest()


def key(p, with_pin):
    """The plugged-in key for this request's provider, its PIN checked when asked."""
    try:
        with open(sys.argv[2], encoding="utf-8") as f:
            k = dict(line.strip().split("=", 1) for line in f if "=" in line)
    except FileNotFoundError:
        raise Refuse(1168, "未找到证书设备")
    sm2 = k.get("alg", "0") == "1"
    if p.get("dwProvType") != ("2050" if sm2 else "1") or (sm2 and p.get("strContainer") != "//SM2/SM2CONTAINER0002"):
        raise Refuse(1168, "未找到证书设备")
    if with_pin and p.get("password", "") != k["pin"]:
        raise Refuse(1326, "证书口令错误")
    return k


def answer(path, p):
    if path == "/api/getVersion":
        return {"version": VERSION}
    if path == "/api/verifyPin":
        key(p, True)
        return {}
    if path == "/api/readCertInfo":
        k = key(p, False)
        if p.get("certInfoNo") != "71":
            raise Refuse(87, "不支持的证书信息项%s" % p.get("certInfoNo"))
        return {"certInfo": k["nsrsbh"]}
    if path == "/api/clientHello":
        return {"clientHello": key(p, False)["nsrsbh"] + ":" + secrets.token_hex(8)}
    if path == "/api/clientAuth":
        k = key(p, True)
        if not p.get("serverHello"):
            raise Refuse(87, "参数错误")
        return {"clientAuth": md5(p["serverHello"] + ":" + k["nsrsbh"])}
    if path == "/api/signData":
        return {"p7Signature": md5(p.get("data", "") + ":" + key(p, True)["nsrsbh"])}
    return None


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        p = dict(parse_qsl(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8"), keep_blank_values=True))
        try:
            result = answer(self.path, p)
            if result is None:
                return self.send_error(404)
            result.update(code="0", msg="成功")
        except Refuse as e:
            result = {"code": str(e.args[0]), "msg": e.args[1]}
        data = json.dumps(result, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


def main():
    folder = tempfile.mkdtemp()
    cert, pem = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "365", "-subj", "/CN=127.0.0.1",
                    "-keyout", pem, "-out", cert], check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, pem)
    shutil.rmtree(folder)
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("https://127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
