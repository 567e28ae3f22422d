#!/usr/bin/env python3
"""STAND-IN: the fiscal data operators (OFD, OISM, OKP) that BraneLix forwards the register's
notices to (FdoBasicThread, Fdo.SendPacket, FiscalCmd.read*Notice / Load*Answer).

Not a real operator. One TCP port on 127.0.0.1 per kind. Each connection carries one packet:
4-byte signature, 26-byte header (bytes 20-21: body length, little-endian), body. The answer is
the signature the program expects for that kind (FiscalCommon.Signature_OFD / _OISM / _OKP), the
request's header with the answer's body length at 20-21, and a body made from the request:
CRC-32 of the request body (4 bytes LE), its length (2 bytes LE) and the kind's name.
Every exchange is logged to stderr.
"""
import argparse
import os
import socketserver
import struct
import sys
import threading
import time
import zlib

SIGNATURES = {
    "OFD": bytes([0x2A, 0x08, 0x41, 0x0A]),
    "OISM": bytes([0xDD, 0x80, 0xCA, 0xA1]),
    "OKP": bytes([0xDD, 0x80, 0xCA, 0xA1]),
}


def log(msg):
    print(time.strftime("%H:%M:%S"), "fdo:", msg, file=sys.stderr, flush=True)


def recv_exact(sock, n):
    data = b""
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            raise ConnectionError(f"closed after {len(data)} of {n} bytes")
        data += chunk
    return data


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        kind, sock = self.server.kind, self.request
        sock.settimeout(10)
        try:
            sign = recv_exact(sock, 4)
            header = recv_exact(sock, 26)
            body_len = header[20] | header[21] << 8
            body = recv_exact(sock, body_len)
            answer_body = struct.pack("<IH", zlib.crc32(body), body_len) + kind.encode("ascii")
            answer_header = header[:20] + struct.pack("<H", len(answer_body)) + header[22:]
            sock.sendall(SIGNATURES[kind] + answer_header + answer_body)
            log(f"{kind} {self.client_address[0]}:{self.client_address[1]} request sign={sign.hex().upper()} "
                f"header={header.hex().upper()} body={body_len} bytes -> answer body={answer_body.hex().upper()}")
        except OSError as e:
            log(f"{kind} {self.client_address[0]}:{self.client_address[1]} failed: {e}")


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True

    def __init__(self, addr, kind):
        super().__init__(addr, Handler)
        self.kind = kind


def main():
    ap = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    ap.add_argument("--host", default=os.environ.get("FDO_HOST", "127.0.0.1"))
    for kind in SIGNATURES:
        ap.add_argument(f"--{kind.lower()}", type=int, metavar="PORT", help=f"port of the {kind} stand-in")
    args = ap.parse_args()

    servers = [Server((args.host, port), kind) for kind in SIGNATURES if (port := getattr(args, kind.lower()))]
    if not servers:
        ap.error("give at least one of --ofd, --oism, --okp")
    for srv in servers:
        threading.Thread(target=srv.serve_forever, daemon=True).start()
        log(f"{srv.kind} listening on {args.host}:{srv.server_address[1]}")
    try:
        threading.Event().wait()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
