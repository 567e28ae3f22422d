#!/usr/bin/env python3
"""STAND-IN: the cloud account that BraneLix talks to over HTTP (SolrerexHttpClientCfg).

Not the real service. It answers on 127.0.0.1 what the program sends:
  POST <postApi>            SolrerexWebInfo JSON      -> BraneLixRestAnswer JSON (user info and the
                                                         firmware image this server serves)
  POST <postApiDownloadFW>  ImgDownloadFW_Req JSON    -> ImgDownloadFW_Answer JSON (one hex block
                                                         of the image and its CRC-32)
  GET  /api/logs/ping                                 -> {"ok": true}  (LogSender.Ping)
  POST /api/logs/upload     multipart/form-data       -> {"ok", "ticket", "message"}; the zip is
                            (file, kkm, comment,         stored in the data folder
                            appVersion)
  POST /                    (reachability check of the info window) -> {}
It grants no licence: activeSolrerexLicense is always empty. Every request is logged to stderr.
"""
import argparse
import email.parser
import email.policy
import io
import json
import os
import sys
import threading
import time
import zipfile
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PING_PATH = "/api/logs/ping"
UPLOAD_PATH = "/api/logs/upload"


def log(msg):
    print(time.strftime("%H:%M:%S"), "cloud:", msg, file=sys.stderr, flush=True)


class Image:
    """The firmware image offered to the registers: version, bytes, size, CRC-32."""

    def __init__(self, path, version, block):
        self.version = version
        self.block = block
        self.data = b""
        if path:
            with open(path, "rb") as f:
                self.data = f.read()
        self.crc = zlib.crc32(self.data)
        if path and not 0 < len(self.data) <= 0x400000:
            log(f"WARNING image size {len(self.data)} is outside 1..0x400000, the program rejects it")

    def info(self):
        if not self.version or not self.data:
            return None
        return {"fwVersion": self.version, "imgByteSize": len(self.data), "imgCRC32": self.crc}

    def block_at(self, offset):
        rest = len(self.data) - offset
        n = min(self.block, rest)
        # The program refuses blocks under 8 bytes, so a short tail rides with the block before it.
        if 0 < rest - n < 8:
            n = rest
        return self.data[offset:offset + n]


class Handler(BaseHTTPRequestHandler):
    server_version = "CloudStub/1"

    def send_json(self, obj, code=200):
        body = json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)
        log(f"  -> {code} {body[:300].decode('utf-8', 'replace')}")

    def read_body(self):
        if "chunked" not in self.headers.get("Transfer-Encoding", "").lower():
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))
        body = b""  # a JsonContent of System.Net.Http.Json has no length and goes chunked
        while True:
            size = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
            if size == 0:
                while self.rfile.readline().strip():
                    pass
                return body
            body += self.rfile.read(size)
            self.rfile.readline()

    def do_GET(self):
        if self.path == PING_PATH:
            return self.send_json({"ok": True})
        self.send_json({"error": "not found"}, 404)

    def do_POST(self):
        body = self.read_body()
        cfg = self.server.cfg
        try:
            if self.path == cfg.api:
                return self.web_info(json.loads(body))
            if self.path == cfg.api_download_fw:
                return self.download_fw(json.loads(body))
            if self.path == UPLOAD_PATH:
                return self.upload(body)
            if self.path == "/":
                return self.send_json({})
        except (ValueError, AttributeError, TypeError) as e:
            return self.send_json({"error": f"bad request: {e}"}, 400)
        self.send_json({"error": "not found"}, 404)

    def web_info(self, req):
        img = self.server.image
        sn, ver = req.get("sn") or "", req.get("version") or ""
        log(f"  web info SN={sn} VER={ver} MAC={req.get('macAddr')} shift={req.get('shiftStatus')} "
            f"queued={req.get('countQueuedDocs')} braneLix={req.get('braneLixVer')}/{req.get('braneLixArch')}")
        info = img.info()
        text = f"ККТ {sn}: версия ПО {ver or '?'}, документов в очереди ОФД: {req.get('countQueuedDocs') or 0}."
        if info and info["fwVersion"] != ver:
            text += f" Доступно обновление ПО {info['fwVersion']}."
        self.send_json({
            "infoForUser": text,
            "availableFwDescription": (f"ПО {info['fwVersion']}, {info['imgByteSize']} байт, "
                                       f"CRC32 {info['imgCRC32']:08X}") if info else "",
            "availableImgInfoFW": info,
            "activeSolrerexLicense": "",
        })

    def download_fw(self, req):
        img = self.server.image
        offset = int(req.get("imgByteOffset") or 0)
        log(f"  download FW SN={req.get('fiscalSN')} VER={req.get('fwVersion')} "
            f"CRC={req.get('imgCRC32')} offset={offset}")
        info = img.info()
        if (not info or req.get("fwVersion") != info["fwVersion"] or req.get("imgCRC32") != info["imgCRC32"]
                or not 0 <= offset < info["imgByteSize"]):
            return self.send_json({"error": "no such image or offset"}, 404)
        block = img.block_at(offset)
        self.send_json({
            "requestedDownload": req,
            "imgBlockCRC32": zlib.crc32(block),
            "hexImgBlock": block.hex().upper(),
            "activeSolrerexLicense": "",
        })

    def upload(self, body):
        msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
            b"Content-Type: " + self.headers.get("Content-Type", "").encode("latin-1") + b"\r\n\r\n" + body)
        fields, zip_name, zip_bytes = {}, None, None
        for part in msg.iter_parts() if msg.is_multipart() else []:
            name = part.get_param("name", header="content-disposition")
            if part.get_filename():
                zip_name, zip_bytes = part.get_filename(), part.get_payload(decode=True)
            elif name:
                fields[name] = part.get_payload(decode=True).decode("utf-8", "replace")
        log(f"  upload file={zip_name} size={len(zip_bytes or b'')} fields={fields}")
        if zip_bytes is None:
            return self.send_json({"ok": False, "message": "Нет файла архива."}, 400)
        if not zipfile.is_zipfile(io.BytesIO(zip_bytes)):
            return self.send_json({"ok": False, "message": "Файл не является ZIP-архивом."}, 400)
        with self.server.lock:
            self.server.seq += 1
            ticket = f"{time.strftime('%Y%m%d')}-{self.server.seq:04d}"
        base = os.path.join(self.server.cfg.data_dir, f"{ticket}_{os.path.basename(zip_name) or 'logs.zip'}")
        with open(base, "wb") as f:
            f.write(zip_bytes)
        with open(base + ".json", "w", encoding="utf-8") as f:
            json.dump(dict(fields, ticket=ticket, file=os.path.basename(base)), f, ensure_ascii=False)
        self.send_json({"ok": True, "ticket": ticket, "message": f"Лог-файлы приняты, заявка {ticket}."})

    def log_message(self, fmt, *args):
        log(f"{self.address_string()} {fmt % args}")


def main():
    ap = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    ap.add_argument("--host", default=os.environ.get("CLOUD_HOST", "127.0.0.1"))
    ap.add_argument("--port", type=int, default=8080)
    ap.add_argument("--data-dir", default="cloud-data", help="where uploaded log zips are stored")
    ap.add_argument("--fw", help="firmware image file offered to the registers")
    ap.add_argument("--fw-version", default="", help="version of that image, e.g. 1.2.23")
    ap.add_argument("--block", type=int, default=4096, help="bytes per image block")
    ap.add_argument("--api", default="/index.php?s=datastore", help="postApi of SolrerexHttpClientCfg")
    ap.add_argument("--api-download-fw", default="/index.php?s=fwget", help="postApiDownloadFW")
    cfg = ap.parse_args()
    os.makedirs(cfg.data_dir, exist_ok=True)

    srv = ThreadingHTTPServer((cfg.host, cfg.port), Handler)
    srv.cfg, srv.image, srv.lock = cfg, Image(cfg.fw, cfg.fw_version, max(8, cfg.block)), threading.Lock()
    # Tickets go on from the uploads already stored, so a restart does not repeat them.
    srv.seq = sum(1 for n in os.listdir(cfg.data_dir) if n.endswith(".zip"))
    log(f"listening on {cfg.host}:{cfg.port} image={srv.image.info()} data={cfg.data_dir}")
    try:
        srv.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
