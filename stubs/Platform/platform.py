#!/usr/bin/env python3
"""Stand-in for the invoice-deduction platform that 006_DALREMEX's Zzsfw talks to.

Serves URLMaker's paths on 127.0.0.1, one handler each (HANDLERS below), answering in the
platform's JSONP form jsonpCallback({"key1": code, "key2": ...}). State lives in memory, loaded
at start from invoices.json beside this file (or the file given): taxpayers, their invoices with
selection / confirmation / refund states, the current tax period (ssq) and the page version.

- Logins: /nokeylogin takes the DZSWJ_TGC cookie and redirects to /index?<ticket>; /login turns
  the ticket into a session token. The session belongs to the tax number of its first request.
- The key login: /keylogin's CLIENT-HELLO and CLIENT-AUTH (see keylogin) open a session for the
  key's tax number; /test answers the page version.
- Every answer to a request carrying a token brings a new token (the old one stops working), in
  the key the client reads for that request; refusals carry the message in key2.
- Sign values (sign) are checked as the page script computes them, jm_md5 of the signed fields,
  and publickey as ck(cert, ts, "", key, token) with the key that /querymm gave for ts.
- Tables follow DataTables paging (aoData iDisplayStart/iDisplayLength, iTotalRecords).

    python3 platform.py PORT [DATA_FILE]      (PORT 0 picks a free port)
The first line printed is the platform's base URL.
"""
import hashlib, json, os, re, secrets, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, quote_plus, unquote, urlsplit

STATE_TEXT = {"gx": "勾选中", "tj": "已申请统计", "qr": "已确认"}


class Refuse(Exception):
    def __init__(self, code, msg):
        super().__init__(msg)
        self.code, self.msg = code, msg


def md5(text):
    return hashlib.md5(text.encode("utf-8")).hexdigest()


def net_urlencode(text):
    """HttpUtility.UrlEncode(text, UTF8) as the client computes it."""
    enc = quote_plus(text, safe="!*()").replace("~", "%7E")
    return re.sub("%[0-9A-F]{2}", lambda m: m.group(0).lower(), enc)


def money(values):
    return "%.2f" % sum(float(v) for v in values)


class Platform:
    def __init__(self, data):
        self.version, self.ssq = data["ymbb"], data["ssq"]
        self.taxpayers = {t["nsrsbh"]: dict(t, qrmm=None, mm={}) for t in data["taxpayers"]}
        self.invoices = data["invoices"]
        self.sessions = {}   # token -> session: cert (None until the first request), token
        self.tickets = {}    # login ticket -> hash location
        self.lock = threading.Lock()

    # -- what the handlers share ------------------------------------------------------------
    def own(self, cert, **match):
        return [i for i in self.invoices
                if i["gfsbh"] == cert and all(i[k] == v for k, v in match.items())]

    def deadline(self):
        y, m = int(self.ssq[:4]), int(self.ssq[4:])
        return "%04d-%02d-15" % (y + m // 12, m % 12 + 1)

    def stats(self, invs):
        """Rows of counts and sums by invoice type: fplx,count,je,se;…"""
        types = sorted({i["fplx"] for i in invs})
        return ";".join("%s,%d,%s,%s" % (t, len([i for i in invs if i["fplx"] == t]),
                                         money(i["je"] for i in invs if i["fplx"] == t),
                                         money(i["se"] for i in invs if i["fplx"] == t)) for t in types)

    def pending(self, cert):
        """Selected invoices of the current period not yet confirmed."""
        return self.own(cert, gxzt="1", qrssq="")


class Request:
    """One request: its parameters (query and form, decoded) and the session it authenticates."""

    def __init__(self, platform, params, cookies):
        self.pf, self.p, self.cookies = platform, params, cookies
        self.cert = params.get("cert") or params.get("key1") or ""
        self.token = params.get("token") or params.get("key2") or ""
        self.token_key = None   # the key that carries the next token
        self.table = False      # a table answer: a refusal still carries an empty page in key3
        self.session = None

    def version(self):
        if "ymbb" in self.p and self.p["ymbb"] != self.pf.version:
            raise Refuse("n4000002", "页面版本已更新为%s，请升级客户端" % self.pf.version)

    def auth(self, token_key=None, table=False):
        """The taxpayer of this request's session; refuses a stale token or another tax number."""
        self.table = table
        self.version()
        s = self.pf.sessions.get(self.token)
        if s is None or s["token"] != self.token or s["cert"] not in (None, self.cert):
            raise Refuse("n4000001", "token无效或已过期，请重新登录")
        if self.cert not in self.pf.taxpayers:
            raise Refuse("n4000004", "纳税人%s不存在" % self.cert)
        s["cert"] = self.cert
        self.session, self.token_key = s, token_key
        return self.pf.taxpayers[self.cert]

    def sign(self, signed):
        if self.p.get("sign") != md5(signed):
            raise Refuse("n4000003", "签名校验失败")

    def publickey(self, tp):
        """ck's publickey over the key material that /querymm gave for ts (sign type 06)."""
        sign_type, key = tp["mm"].pop(self.p.get("ts", ""), (None, ""))
        if sign_type != "06" or self.p.get("publickey") != md5(self.cert + self.p["ts"] + key + self.token):
            raise Refuse("n4000003", "publickey校验失败")

    def ao(self, name, default=0):
        ao = {a["name"]: a["value"] for a in json.loads(self.p.get("aoData") or "[]")}
        return int(ao.get(name, default))

    def page(self, rows):
        """One DataTables page of rows, as aoData asks for it."""
        start, length = self.ao("iDisplayStart"), self.ao("iDisplayLength", len(rows))
        return {"aaData": rows[start:start + length], "iTotalRecords": len(rows)}

    def finish(self, keys):
        """Puts a new token in the request's token key (a refusal's message keeps key2); a
        table's next page is asked for with the token its previous page brought."""
        s, key = self.session, "key%d" % (self.token_key or 0)
        if s is not None and self.token_key and key not in keys:
            self.pf.sessions.pop(s["token"], None)
            s["token"] = secrets.token_hex(16)
            self.pf.sessions[s["token"]] = s
            keys[key] = s["token"]
        return keys


# -- one handler per URLMaker path ----------------------------------------------------------

def nokeylogin(r):
    if not r.cookies.get("DZSWJ_TGC"):
        raise Refuse(401, "未登录电子税务局")
    ticket = secrets.token_hex(8)
    r.pf.tickets[ticket] = r.p.get("hashLocation", "")
    return {"redirect": "/index?" + ticket}


def index(r):
    return {"page": "<html><body>登录中</body></html>"}


def login(r):
    r.version()
    hash_location = r.pf.tickets.pop(r.p.get("id", ""), None)
    if hash_location is None:
        raise Refuse("n4000006", "登录凭证无效或已使用")
    token = secrets.token_hex(16)
    r.pf.sessions[token] = {"cert": None, "token": token}
    return {"key1": "3", "key2": token, "key3": "登录成功", "key4": hash_location}


def quit(r):
    r.auth()
    r.pf.sessions.pop(r.session["token"])
    r.session = None
    return {"key1": "200"}


def cookies_js(r):
    return {"script": 'var ymbb = "%s";\nvar ssq = "%s";\n' % (r.pf.version, r.pf.ssq)}


def querymm(r):
    r.version()
    tp = r.pf.taxpayers.get(r.cert)
    if tp is None:
        raise Refuse("n4000004", "纳税人%s不存在" % r.cert)
    ts = int(time.time() * 1000)
    while str(ts) in tp["mm"]:
        ts += 1
    tp["mm"][str(ts)] = (r.p.get("type", ""), secrets.token_hex(16))
    return {"key1": "200", "key2": str(ts), "key3": tp["mm"][str(ts)][1]}


def nsrcx(r):
    tp = r.auth(3)
    return {"key1": "200", "key2": ",".join(tp[k] for k in ("name", "mail", "tel", "addr", "zipcode")),
            "key6": "0" if tp["qrmm"] is None else "1"}


def fpcx(r):
    if "xgbz" in r.p:   # Nsrtj: the taxpayer's details, name and addr escaped twice by the client
        tp = r.auth(3)
        tp.update(name=unquote(r.p["name"]), mail=r.p["mail"], tel=r.p["tel"], addr=unquote(r.p["addr"]),
                  zipcode=r.p["zipcode"], password=r.p["password"], qybz=r.p["qybz"])
        return {"key1": "1", "key2": "纳税人信息保存成功"}
    r.auth(2, table=True)   # FpcxEx: cxfw 0 all, 1 not selected, 2 selected
    cxfw, q, z = r.p.get("cxfw", "0"), r.p.get("kprq_q", ""), r.p.get("kprq_z", "")
    rows = [[str(n + 1), i["fpdm"], i["fphm"], i["kprq"], i["xfsbh"], i["xfmc"], i["je"], i["se"], i["gxzt"], i["qrssq"]]
            for n, i in enumerate(r.pf.own(r.cert))
            if (not q or i["kprq"] >= q) and (not z or i["kprq"] <= z)
            and r.p.get("fpdm", "") in ("", i["fpdm"]) and r.p.get("fphm", "") in ("", i["fphm"])
            and (cxfw == "0" or (cxfw == "1") == (i["gxzt"] == "0"))]
    return {"key1": "1", "key3": r.page(rows)}


def fpgx(r):
    if r.p.get("id") == "queryqrxx":
        return queryqrxx(r, 3)
    tp = r.auth(2)   # Dalremex: select (zt 1) or unselect (zt 0) one invoice
    found = r.pf.own(r.cert, fpdm=r.p.get("fpdm"), fphm=r.p.get("fphm"))
    if not found:
        raise Refuse("n4000005", "发票不存在")
    if found[0]["qrssq"]:
        raise Refuse("n4000005", "发票已于%s确认，不能修改勾选状态" % found[0]["qrssq"])
    if tp["state"] != "gx":
        raise Refuse("n4000005", "当前属期%s，不能修改勾选状态" % STATE_TEXT[tp["state"]])
    if r.p.get("zt") not in ("0", "1"):
        raise Refuse("n4000005", "勾选状态有误")
    found[0]["gxzt"] = r.p["zt"]
    return {"key1": "1"}


def queryqrxx(r, token_key):
    """Confirmation summary of a period (the current one when no ssq is given)."""
    tp = r.auth(token_key)
    ssq = r.p.get("ssq") or r.pf.ssq
    done = r.pf.own(r.cert, qrssq=ssq)
    invs = done or (r.pf.pending(r.cert) if ssq == r.pf.ssq else [])
    return {"key1": "1", "key2": "%s,%d,%s,%s,%s" % (ssq, len(invs), money(i["je"] for i in invs),
                                                     money(i["se"] for i in invs), "已确认" if done else "未确认")}


def qrgycx(r):
    if r.p.get("id") == "querylsqrxx":   # Lsqrxx: the confirmed invoices of one period
        r.auth(3)
        return {"key1": "1", "key2": ";".join("%s,%s,%s,%s" % (i["fpdm"], i["fphm"], i["kprq"], i["se"])
                                               for i in r.pf.own(r.cert, qrssq=r.p.get("ssq", "")))}
    tp = r.auth(4)   # the periods: ssq=count=je=se=confirmed flag
    periods = sorted({i["qrssq"] for i in r.pf.own(r.cert) if i["qrssq"]} | {r.pf.ssq}, reverse=True)
    rows = []
    for ssq in periods:
        invs = r.pf.own(r.cert, qrssq=ssq) or (r.pf.pending(r.cert) if ssq == r.pf.ssq else [])
        confirmed = ssq != r.pf.ssq or tp["state"] == "qr"
        rows.append("%s=%d=%s=%s=%s" % (ssq, len(invs), money(i["je"] for i in invs),
                                        money(i["se"] for i in invs), "1" if confirmed else "0"))
    return {"key1": "200", "key3": ";".join(rows), "key5": "%s;%s" % (r.pf.ssq, r.pf.deadline())}


def qrgx(r):
    ident = r.p.get("id")
    if ident == "queryqrjg":   # Qrjg: the current period's invoices, selected (qrzt 0) or confirmed (1)
        r.auth(2, table=True)
        invs = r.pf.own(r.cert, qrssq=r.pf.ssq) if r.p.get("qrzt") == "1" else r.pf.pending(r.cert)
        rows = [[str(n + 1), i["fpdm"], i["fphm"], i["kprq"], i["xfsbh"], i["je"], i["se"], i["qrssq"]]
                for n, i in enumerate(invs)]
        return {"key1": "1", "key3": r.page(rows)}
    if ident == "queryqrxx":
        return queryqrxx(r, 3)
    tp = r.auth(3)
    if "publickey" in r.p:
        r.publickey(tp)
    if ident == "querysbzt":
        return {"key1": "1", "key2": "%s,%s" % (r.pf.ssq, STATE_TEXT[tp["state"]])}
    if ident == "queryqrhz":   # summary of what a confirmation would take, and its signature
        invs = r.pf.pending(r.cert)
        if not invs:
            raise Refuse("n4000005", "当前属期没有已勾选未确认的发票")
        summary = ";".join(row.replace(",", "=") for row in r.pf.stats(invs).split(";"))
        tp["signature"] = md5(r.cert + r.pf.ssq + summary)
        return {"key1": "1", "key2": summary + "*" + tp["signature"]}
    if ident == "rollback":
        if tp["state"] != "qr":
            raise Refuse("n4000005", "当前属期未确认，无需回退")
        for i in r.pf.own(r.cert, qrssq=r.pf.ssq):
            i["qrssq"] = ""
        tp["state"] = "tj"
        return {"key1": "1", "key2": "已回退%s的确认" % r.pf.ssq}
    raise Refuse("n4000007", "不支持的请求%s" % ident)


def hqssq(r):
    r.auth(2)
    return {"key1": "200", "key3": "%s;%s" % (r.pf.ssq, r.pf.deadline())}


def sbqrxxcx(r):
    tp = r.auth(4)
    invs = r.pf.own(r.cert, qrssq=r.pf.ssq) or r.pf.pending(r.cert)
    return {"key1": "1", "key2": "%s,%d,%s,%s" % (r.pf.ssq, len(invs), money(i["se"] for i in invs),
                                                  STATE_TEXT[tp["state"]])}


def dktj(r):
    tp = r.auth(2)
    if r.p.get("qt") == "dq":   # the current period, once its statistics are applied for
        invs = r.pf.own(r.cert, qrssq=r.pf.ssq) or r.pf.pending(r.cert)
        tjyf, ready = r.pf.ssq, tp["state"] != "gx"
    else:
        tjyf = r.p.get("tjyf", "")
        invs = r.pf.own(r.cert, qrssq=tjyf)
        ready = bool(tjyf)
    if not (ready and invs):
        return {"key1": "200", "key3": "22", "key4": ""}
    return {"key1": "200", "key3": "20", "key4": r.pf.stats(invs), "key10": tjyf,
            "key9": "%d;%s;%s" % (len(invs), money(i["je"] for i in invs), money(i["se"] for i in invs))}


def dkrzsb(r):
    tp = r.auth(2)
    tjyf = r.p.get("tjyf", "")
    r.sign(tjyf)
    if tjyf != r.pf.ssq:
        raise Refuse("n4000005", "统计月份%s不是当前属期%s" % (tjyf, r.pf.ssq))
    if r.p.get("id") == "sqscdktjbb":
        if tp["state"] != "gx":
            raise Refuse("n4000005", "当前属期%s，不能申请统计" % STATE_TEXT[tp["state"]])
        tp["state"] = "tj"
        invs = r.pf.pending(r.cert)
        return {"key1": "200", "key3": "%s申请统计成功：%d份，税额%s" % (tjyf, len(invs), money(i["se"] for i in invs))}
    if r.p.get("id") == "qxsb":
        if tp["state"] != "tj":
            raise Refuse("n4000005", "当前属期%s，不能撤销统计" % STATE_TEXT[tp["state"]])
        tp["state"] = "gx"
        return {"key1": "200", "key3": "%s撤销统计成功" % tjyf}
    raise Refuse("n4000007", "不支持的请求%s" % r.p.get("id"))


def refund_done(r, tjyf):
    return [i for i in r.pf.own(r.cert, tsgxzt="1") if i["tsqryf"].replace("-", "") == tjyf]


def tstj(r):
    tjyf = r.p.get("tjyf", "")
    if r.p.get("id") == "tsmx":   # Tstjmx: the confirmed refund invoices of the month
        r.auth(2, table=True)
        rows = [[i["fpdm"], i["fphm"], i["kprq"], i["xfsbh"], i["je"], i["se"], i["tsqryf"], str(n + 1)]
                for n, i in enumerate(refund_done(r, tjyf))]
        return {"key1": "200", "key3": r.page(rows)}
    r.auth(2)
    invs = refund_done(r, tjyf)
    if not invs:
        return {"key1": "200", "key3": "22", "key4": ""}
    return {"key1": "200", "key3": "20", "key4": r.pf.stats(invs)}


def downloadts(r):
    r.auth()   # the export's three steps keep the token: the client sends the same one to each
    invs = refund_done(r, r.p.get("tjyf", ""))
    if r.p.get("type") == "HELLO":
        return {"key1": "200"}
    if r.p.get("id") == "tsfpmxxzsl":
        return {"key1": "200", "key2": str(len(invs)), "key3": "1" if invs else "0"}
    if r.p.get("randomKey"):
        lines = ["发票代码,发票号码,开票日期,销方税号,金额,税额,确认月份"] + [
            ",".join(i[k] for k in ("fpdm", "fphm", "kprq", "xfsbh", "je", "se", "tsqryf")) for i in invs]
        return {"key1": "200", "key2": str(len(invs)), "key3": "\n".join(lines)}
    raise Refuse("n4000007", "不支持的下载请求")


def tsqrgx(r):
    tp = r.auth(3)
    waiting = [i for i in r.pf.own(r.cert, tsgxzt="1") if not i["tsqryf"]]
    method = r.p.get("method")
    if not waiting:
        raise Refuse("n4000005", "没有待确认的退税勾选发票")
    if method == "fpqrhz":
        summary = "%d=%s=%s" % (len(waiting), money(i["je"] for i in waiting), money(i["se"] for i in waiting))
        tp["tssignature"] = md5(r.cert + summary)
        return {"key1": "200", "key2": summary + "*" + tp["tssignature"]}
    if method == "commitfpqrxx":
        rzyf = r.p.get("rzyf", "")
        r.sign(rzyf)
        if rzyf != r.pf.ssq[:4] + "-" + r.pf.ssq[4:]:
            raise Refuse("n4000005", "确认月份%s不是当前属期" % rzyf)
        for i in waiting:
            i["tsqryf"] = rzyf
        return {"key1": "200", "key2": "已确认%d份退税勾选发票" % len(waiting)}
    raise Refuse("n4000007", "不支持的请求%s" % method)


def szqrmm(r):
    tp = r.auth(2)
    ident, p = r.p.get("id"), r.p
    if ident in ("commitqrmm", "updateqrmm"):
        r.sign(p["ypassword"] + p["xpassword"] + p["qrpassword"] + p["confirpassword"]
               + net_urlencode(p["question"]) + net_urlencode(p["answer"]))
        if ident == "updateqrmm" and p["ypassword"] != tp["qrmm"]:
            raise Refuse("n4430188", "原确认密码错误")
        new = p["xpassword"] if ident == "updateqrmm" else p["qrpassword"]
        if not new or new != p["confirpassword"]:
            raise Refuse("n4000005", "两次输入的确认密码不一致")
        tp.update(qrmm=new, question=p["question"], answer=p["answer"])
        return {"key1": "200", "key3": "确认密码保存成功"}
    if ident == "cxqrmmbz":
        return {"key1": "200", "key3": "0" if tp["qrmm"] is None else "1", "key4": tp.get("question", "")}
    if ident == "cxqrmm":
        return {"key1": "200", "key3": "1" if tp["qrmm"] is not None and p.get("password") == tp["qrmm"] else "0"}
    if ident == "wjmm":
        r.sign(r.cert + net_urlencode(p.get("answer", "")))
        if tp["qrmm"] is None or p.get("answer") != tp.get("answer"):
            return {"key1": "200", "key3": "0"}
        tp["qrmm"] = None
        return {"key1": "200", "key3": "1"}
    if ident == "czqrmm":   # Czqrmm: the password is cleared (key3 0: there was none), to be set anew
        was_set, tp["qrmm"] = tp["qrmm"] is not None, None
        return {"key1": "200", "key3": "1" if was_set else "0"}
    raise Refuse("n4000007", "不支持的请求%s" % ident)


# -- invoice download, check and detail (Fpxz, Fpcy, GetFpmx): types as Tools.getConverFplx names them

EXT_FPLX = {"01": "1", "03": "2", "04": "3", "10": "4", "11": "5", "15": "6"}


def ext_fplx(i):
    return EXT_FPLX.get(i["fplx"], i["fplx"])


def sides(r):
    """The taxpayer's invoices: bought (sjlx 1, 进项), sold (sjlx 2, 销项), or both (no sjlx)."""
    sjlx = r.p.get("sjlx", "")
    return [i for i in r.pf.invoices
            if (sjlx != "2" and i["gfsbh"] == r.cert) or (sjlx != "1" and i["xfsbh"] == r.cert)]


def fpxz(r):
    r.auth(2)
    q, z, fplx = r.p.get("kprq_q", ""), r.p.get("kprq_z", ""), r.p.get("fplx", "")
    invs = [i for i in sides(r) if (not q or i["kprq"] >= q) and (not z or i["kprq"] <= z)
            and fplx in ("", ext_fplx(i))]
    size = int(r.p.get("pagesize") or 100)
    start = (int(r.p.get("page") or 1) - 1) * size
    rows = invs[start:start + size] if start >= 0 else []
    return {"key1": "200", "key4": str(len(invs)), "key3": ";".join(
        ",".join([i["fpdm"], i["fphm"], i["kprq"], ext_fplx(i), i["xfsbh"], i["xfmc"], i["je"], i["se"]]) for i in rows)}


def one_invoice(r):
    """The taxpayer's invoice fpdm/fphm; refused unless its type and date are the ones given."""
    r.auth(2)
    found = [i for i in sides(r) if (i["fpdm"], i["fphm"]) == (r.p.get("fpdm"), r.p.get("fphm"))]
    if not found:
        raise Refuse("n4000005", "发票不存在")
    wrong = [name for name, k, real in (("发票类型", "fplx", ext_fplx(found[0])), ("开票日期", "kprq", found[0]["kprq"]))
             if r.p.get(k) != real]
    if wrong:
        raise Refuse("n4000008", "发票信息不一致：" + "、".join(wrong))
    return found[0]


def fpcy(r):
    i = one_invoice(r)
    state = "已确认" if i["qrssq"] else "已勾选" if i["gxzt"] == "1" else "未勾选"
    return {"key1": "200", "key3": ",".join([i["fpdm"], i["fphm"], i["kprq"], i["xfsbh"], i["je"], i["se"], state])}


def fpmx(r):
    i = one_invoice(r)
    return {"key1": "200", "key3": ",".join([i["fpdm"], i["fphm"], i["kprq"], ext_fplx(i), i["xfsbh"], i["xfmc"],
                                             i["gfsbh"], i["je"], i["se"], money([i["je"], i["se"]])])}


# -- the key login (Zzsfw.LoginInit … Loadtoken) ----------------------------------------------

KEY_HELLOS = {}   # serverRandom -> (the key's tax number, serverHello), until the key answers


def test(r):
    r.version()
    return {"key1": "200", "key2": r.pf.version}


def keylogin(r):
    """CLIENT-HELLO takes the key's hello (nsrsbh:random) and gives serverHello and serverRandom;
    CLIENT-AUTH checks the key's answer to serverHello and its signature of serverRandom, as the
    key's stand-ins compute them (md5 of the text + ":" + nsrsbh), and opens a session for the
    certificate's tax number, which must be the one the client logs in as."""
    r.version()
    if r.p.get("type") == "CLIENT-HELLO":
        nsrsbh = r.p.get("clientHello", "").split(":")[0]
        if nsrsbh not in r.pf.taxpayers:
            raise Refuse("n4000004", "纳税人%s不存在" % nsrsbh)
        server_random = secrets.token_hex(8)
        KEY_HELLOS[server_random] = (nsrsbh, server_random + ":" + md5(r.p["clientHello"] + server_random))
        return {"key1": "200", "key2": KEY_HELLOS[server_random][1], "key3": server_random}
    if r.p.get("type") == "CLIENT-AUTH":
        nsrsbh, server_hello = KEY_HELLOS.pop(r.p.get("serverRandom", ""), (None, ""))
        if (nsrsbh is None or r.p.get("clientAuthCode") != md5(server_hello + ":" + nsrsbh)
                or r.p.get("signature") != md5(r.p["serverRandom"] + ":" + nsrsbh)):
            raise Refuse("n4000008", "证书认证失败，请重新登录")
        if r.cert != nsrsbh:
            raise Refuse("n4000009", "登录税号%s与证书税号%s不一致" % (r.cert, nsrsbh))
        token = secrets.token_hex(16)
        r.pf.sessions[token] = {"cert": nsrsbh, "token": token}
        return {"key1": "3", "key2": token, "key3": "登录成功"}
    raise Refuse("n4000007", "不支持的请求%s" % r.p.get("type"))


HANDLERS = {
    "/nokeylogin": nokeylogin, "/index": index, "/login": login, "/quit": quit,
    "/js/cookies.js": cookies_js, "/querymm": querymm, "/nsrcx": nsrcx, "/fpcx": fpcx,
    "/fpgx": fpgx, "/qrgycx": qrgycx, "/qrgx": qrgx, "/hqssq": hqssq, "/sbqrxxcx": sbqrxxcx,
    "/dktj": dktj, "/dkrzsb": dkrzsb, "/tstj": tstj, "/downloadts": downloadts,
    "/tsqrgx": tsqrgx, "/szqrmm": szqrmm,
    "/fpxz": fpxz, "/fpcy": fpcy, "/fpmx": fpmx,
    "/test": test, "/keylogin": keylogin,
}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.handle_request(b"")

    def do_POST(self):
        self.handle_request(self.rfile.read(int(self.headers.get("Content-Length", 0))))

    def handle_request(self, body):
        url = urlsplit(self.path)   # also the absolute form a proxy is asked for
        params = dict(parse_qsl(url.query, keep_blank_values=True))
        params.update(parse_qsl(body.decode("utf-8"), keep_blank_values=True))
        cookies = dict(c.strip().split("=", 1) for c in self.headers.get("Cookie", "").split(";") if "=" in c)
        handler = HANDLERS.get(url.path)
        if handler is None:
            return self.send(404, "text/plain", "not found")
        r = Request(self.server.platform, params, cookies)
        with self.server.platform.lock:
            try:
                keys = handler(r)
            except Refuse as e:
                if isinstance(e.code, int):
                    return self.send(e.code, "text/plain; charset=utf-8", e.msg)
                keys = {"key1": e.code, "key2": e.msg}
                if r.table:
                    keys["key3"] = {"aaData": [], "iTotalRecords": 0}
            keys = r.finish(keys)
        if "redirect" in keys:
            self.send_response(302)
            self.send_header("Location", keys["redirect"])
            self.send_header("Content-Length", "0")
            self.end_headers()
        elif "page" in keys or "script" in keys:
            self.send(200, "text/html; charset=utf-8" if "page" in keys else "application/javascript",
                      keys.get("page") or keys["script"])
        else:
            self.send(200, "application/javascript; charset=utf-8",
                      "jsonpCallback(" + json.dumps(keys, ensure_ascii=False) + ")")

    def send(self, code, ctype, text):
        data = text.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


def main():
    data_file = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "invoices.json")
    with open(data_file, encoding="utf-8") as f:
        platform = Platform(json.load(f))
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.platform = platform
    print("http://127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
