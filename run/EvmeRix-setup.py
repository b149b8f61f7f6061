#!/usr/bin/env python3
"""Makes what EvmeRix reads, in FOLDER (the exe's folder), for a run or a test:
- cc3268.dll, the HX invoice database (tables XXFP, XXFP_XHQD, XXFP_MX) that Test.aa/bb read, and
  in the shipped target collection2.db (already in FOLDER) one invoice collected before it was
  voided in the source;
- registry/, a Mono registry (MONO_REGISTRY_PATH) with HX's App Paths\\fwkp.exe\\<taxNo>.<device>
  keys and Baiwang's skfpkprj\\skfpkprj installdir;
- HX/, BW/, UK/: install folders with tax-number folders and .dat data files (plain SQLite files);
- Desktop/ and Public/Desktop/ (XDG_DESKTOP_DIR, PUBLIC): the UKey edition's shortcut (.lnk).
Paths written for the program are in the Windows form (backslashes) that MONO_IOMAP=all reads.
Usage: EvmeRix-setup.py FOLDER"""
import os
import sqlite3
import struct
import sys

XXFP = ("FPZL,FPDM,FPHM,KPJH,XSDJBH,GFMC,GFSH,GFDZDH,GFYHZH,XFMC,XFSH,XFDZDH,XFYHZH,XSBM,YDXS,JMBBH,MW,"
        "KPRQ,SSYF,HJJE,SLV,HJSE,ZYSPMC,SPSM,JZPZHM,BZ,KPR,SKR,FHR,DYBZ,QDBZ,GFBH,HZTZDH,SPBH,ZFBZ,BSBZ,"
        "XFBZ,JYM,BSQ,XZBZ,PZLB,PZHM,PZYWH,PZZT,PZRQ,HXM,SYH,SBBZ,YYSBZ,WKBZ,DJBZ,CM,DLGRQ,KHYHMC,KHYHZH,"
        "TYDH,QYD,ZHD,XHD,MDD,YYZZH,HYBM,XFDZ,XFDH,JQBH,SCCJMC,YSHWXX,BSZT,SIGN,ZFRQ,WSPZHM,LZDMHM,BSCS,"
        "PZWLYWH,BSRZ,DZSYH,KPSXH,BMBBBH,SPSM_BM,YDBS,DKBDBS").split(",")
LINE = ("FPZL,FPDM,FPHM,FPMXXH,XSDJBH,FPHXZ,JE,SLV,SE,SPMC,SPSM,GGXH,JLDW,SL,DJ,HSJBZ,SPBH,DJMXXH,MXXH,"
        "MXYH,FLBM,XSYH,YHSM,LSLVBS").split(",")
NUMBERS = {"HJJE", "SLV", "HJSE", "JE", "SE", "SL", "DJ", "FPMXXH", "MXXH", "ZFBZ", "QDBZ", "FPHXZ"}
DETAIL = [c for c in LINE if c not in ("MXXH", "MXYH")]   # XXFP_MX has no list-line numbers

HX_TAXNO, HX_DEVICE = "320102123456789", "499000000001"
BW_TAXNO, BW_DEVICE = "91320102MA1ABCDE2X", "499000000002"
UK_TAXNO, UK_DEVICE = "91110108MA01ABCD3Y", "661000000003"

# Invoices: FPDM, FPHM (unpadded, as the source keeps it), KPRQ, QDBZ, ZFBZ, ZFRQ, amount
INVOICES = [
    ("3200191130", "123", "2019-03-05 10:00:00", 0, 0, None, 100.0),
    ("3200191130", "4567", "2019-08-01 09:30:00", 1, 0, None, 300.0),
    ("3200201130", "89", "2020-10-15 11:00:00", 0, 1, "2020-11-02 09:00:00", 50.0),
    ("3200201130", "90", "2020-10-20 14:00:00", 0, 1, "2020-10-21 08:00:00", 80.0),
]


def table(db, name, columns):
    db.execute("create table %s (%s)" % (name, ",".join(
        c + (" NUMERIC" if c in NUMBERS else " DATETIME" if c in ("KPRQ", "ZFRQ") else " TEXT") for c in columns)))


def connect(path):
    """A new, empty database at path."""
    if os.path.exists(path):
        os.remove(path)
    return sqlite3.connect(path)


def insert(db, name, row):
    db.execute("insert into %s (%s) values (%s)" % (name, ",".join(row), ",".join("?" * len(row))),
               list(row.values()))


def invoice(fpdm, fphm, kprq, qdbz, zfbz, zfrq, amount):
    return {"FPZL": "s", "FPDM": fpdm, "FPHM": fphm, "KPJH": "0", "GFMC": "购方" + fphm,
            "XFMC": "销方企业", "XFSH": HX_TAXNO, "KPRQ": kprq, "HJJE": amount, "SLV": 0.13,
            "HJSE": round(amount * 0.13, 2), "QDBZ": qdbz, "ZFBZ": zfbz, "ZFRQ": zfrq}


def line(fpdm, fphm, n, name, amount, list_line=None):
    row = {"FPZL": "s", "FPDM": fpdm, "FPHM": fphm, "FPMXXH": n, "FPHXZ": 0, "JE": amount,
           "SLV": 0.13, "SE": round(amount * 0.13, 2), "SPMC": name, "SL": 1, "DJ": amount}
    if list_line:
        row["MXXH"] = list_line
    return row


def databases(folder):
    source = connect(os.path.join(folder, "cc3268.dll"))
    table(source, "XXFP", XXFP)
    table(source, "XXFP_XHQD", LINE)
    table(source, "XXFP_MX", DETAIL)
    for inv in INVOICES:
        insert(source, "XXFP", invoice(*inv))
        fpdm, fphm = inv[0], inv[1]
        if inv[3]:      # an invoice with a list: its detail line points at the list lines
            insert(source, "XXFP_MX", line(fpdm, fphm, 1, "详见销货清单", inv[6]))
            for n in range(1, 4):
                insert(source, "XXFP_XHQD", line(fpdm, fphm, n, "清单商品%d" % n, inv[6] / 3, n))
        else:
            for n in range(1, 3 if fphm == "123" else 2):
                insert(source, "XXFP_MX", line(fpdm, fphm, n, "商品%d" % n, inv[6]))
    source.commit()
    source.close()

    # The target as the build ships it beside EvmeRix.exe (004_debugg/collection2.db, no rows).
    target = sqlite3.connect(os.path.join(folder, "collection2.db"))
    # Collected earlier, before it was voided: as Test.aa wrote it (number padded to 8, not void).
    fpdm, fphm, kprq, qdbz, zfbz, zfrq, amount = INVOICES[2]
    row = invoice(fpdm, fphm.rjust(8, "0"), kprq, qdbz, 0, None, amount)
    row.update(SKLX=1, SENDSTATUS=1)
    insert(target, "XXFP", row)
    row = line(fpdm, fphm.rjust(8, "0"), 1, "商品1", amount)
    row["MXXH"] = 0
    insert(target, "XXFP_MX", row)
    target.commit()
    target.close()


def windows(path):
    return path.replace("/", "\\")


def registry(folder, keys):
    """Mono's registry: a folder per key (names in lower case), its values in values.xml."""
    for key, values in keys.items():
        path = os.path.join(folder, "registry", "LocalMachine", *key.lower().split("\\"))
        os.makedirs(path, exist_ok=True)
        with open(os.path.join(path, "values.xml"), "w", encoding="utf-8") as f:
            f.write("<values>\n" + "".join('<value name="%s" type="string">%s</value>\n' % (n, v)
                                           for n, v in values.items()) + "</values>\n")


def shortcut(link, target):
    """A Shell Link (.lnk) whose LinkInfo holds the target as its local base path."""
    volume = struct.pack("<IIII", 17, 3, 0, 16) + b"\0"
    ansi = target.encode("ascii", "replace") + b"\0"
    unicode = target.encode("utf-16-le") + b"\0\0"
    base = 0x24 + len(volume)
    offsets = [base, 0, base + len(ansi), base + len(ansi) + 1, base + len(ansi) + 1 + len(unicode)]
    body = volume + ansi + b"\0" + unicode + b"\0\0"
    info = struct.pack("<IIII5I", 0x24 + len(body), 0x24, 1, 0x24, *offsets) + body
    clsid = bytes.fromhex("0114020000000000c000000000000046")
    header = struct.pack("<I16sIIQQQIiIH2xII", 0x4C, clsid, 0x2 | 0x80, 0x20, 0, 0, 0, 0, 0, 1, 0, 0, 0)
    with open(link, "wb") as f:
        f.write(header + info + b"\0\0\0\0")


def data_file(folder, *parts):
    """A .dat data file: here a plain SQLite database of invoices."""
    path = os.path.join(folder, *parts)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    db = connect(path)
    table(db, "XXFP", XXFP)
    insert(db, "XXFP", invoice(*INVOICES[0]))
    db.commit()
    db.close()


def main(folder):
    folder = os.path.abspath(folder)
    databases(folder)
    hx = os.path.join(folder, "HX")
    os.makedirs(os.path.join(hx, "bin"), exist_ok=True)
    with open(os.path.join(folder, "cc3268.dll"), "rb") as f, \
            open(os.path.join(hx, "bin", "cc3268.dll"), "wb") as g:
        g.write(f.read())
    registry(folder, {
        "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\fwkp.exe\\%s.%s" % (HX_TAXNO, HX_DEVICE):
            {"code": "1", "machine": HX_DEVICE, "path": windows(hx)},
        "SOFTWARE\\skfpkprj\\skfpkprj": {"installdir": windows(os.path.join(folder, "BW"))},
    })
    data_file(folder, "BW", BW_TAXNO, BW_DEVICE + "_V5.dat")
    data_file(folder, "UK", UK_TAXNO, UK_DEVICE + "_UKey.dat")
    open(os.path.join(folder, "UK", "UKeyKp.exe"), "wb").close()
    os.makedirs(os.path.join(folder, "Desktop"), exist_ok=True)
    os.makedirs(os.path.join(folder, "Public", "Desktop"), exist_ok=True)
    shortcut(os.path.join(folder, "Public", "Desktop", "增值税发票开票软件（税务UKey版）.lnk"),
             windows(os.path.join(folder, "UK", "UKeyKp.exe")))


if __name__ == "__main__":
    main(sys.argv[1])
