#!/usr/bin/env python3
# STAND-IN for the real fiscal register (test bench only, not the device's firmware).
# One register on a pseudo-terminal: it opens a pty pair, links the slave as --link (e.g.
# /dev/ttyUSB0) and answers the framed XML commands the program sends, from its own state
# (shift, open document, receipts, notice queues, marking check, firmware image).
# Command frame: STX, payload length (2 bytes, little-endian), payload (cp1251 XML), ETX, LRC
# (XOR of STX..ETX). Answer: payload, ETX, LRC (XOR of payload..ETX), as FiscalSerialPortImpl
# reads it. Every command and answer is logged to --log (default stderr).
# Notices: --notices N queues N OFD notices, N OISM notices and N OKP requests at start;
# `kill -USR1 <pid>` queues one more of each; closing a fiscal document (receipt, shift) queues
# its OFD notice, a receipt with marking codes also an OISM notice.
# Notice packet: operator signature (4 bytes), header (26: S/P versions 2+2, FN number 16, body
# length 2 LE, flags 2, CRC 2), random body.
# FW install (DEVICE JOB='6') takes VER from the first "d.d.d" in the flashed image's first 64
# bytes, if any.
import argparse, atexit, base64, datetime, os, pty, random, re, select, signal, sys, termios, tty, zlib

STX, ETX, NAK = 0x02, 0x03, 0x15
SIG_OFD, SIG_OISM = bytes.fromhex('2A08410A'), bytes.fromhex('DD80CAA1')


def lrc(data):
    x = 0
    for b in data:
        x ^= b
    return x


def answer_frame(payload):
    f = payload + bytes([ETX])
    return f + bytes([lrc(f)])


def err(no, desc):
    return f"<ERROR No='{no}' DESC='{desc}'/>"


WRONG = err(450, 'Неправильный запрос')


class Register:
    def __init__(self, args, log):
        self.args, self.log = args, log
        digits = re.sub(r'\D', '', args.serial) or '0'
        self.fn = ('99' + digits.zfill(14))[-16:]
        self.started = datetime.datetime.now()
        self.reg = {'T1041': self.fn, 'T1037': digits.zfill(16)[-16:], 'T1018': digits.zfill(10)[-10:],
                    'T1009': 'г. Тест, ул. Стендовая, 1', 'T1187': 'Стенд', 'T1048': 'ООО Стенд'}
        self.shift, self.shift_opened = 0, None
        self.doc = None        # open document: kind ('TXT'|'OPEN'|'CORR'), lines, marks
        self.fd = 0            # last fiscal document number
        self.queues = {'OFD': [], 'OISM': [], 'OKP': []}   # [number, issued, packet]
        self.oism_no = 0
        self.cashier = None
        self.km = None
        self.t2106 = None
        self.flash = None      # {'len', 'crc', 'img', 'got', 'ok'}
        self.printed = []      # lines of the last closed document, printed by PRINT
        for _ in range(args.notices):
            self.queue_all()

    # --- notices -------------------------------------------------------------------------
    def packet(self, sig, body):
        hdr = bytes(4) + self.fn.encode() + len(body).to_bytes(2, 'little') + bytes(4)
        return sig + hdr + body

    def queue(self, kind, number, body=None):
        body = body if body is not None else os.urandom(random.randint(32, 96))
        sig = SIG_OFD if kind == 'OFD' else SIG_OISM
        self.queues[kind].append([number, datetime.datetime.now(), self.packet(sig, body)])
        self.log(f'queued {kind} notice #{number} ({len(self.queues[kind][-1][2])} bytes)')

    def queue_all(self):
        self.fd += 1
        self.queue('OFD', self.fd)
        self.oism_no += 1
        self.queue('OISM', self.oism_no)
        self.queue('OKP', len(self.queues['OKP']) + 1)

    def fiscal_doc(self):
        self.fd += 1
        self.queue('OFD', self.fd, self.fd.to_bytes(4, 'little') + os.urandom(32))
        return self.fd

    # --- helpers -------------------------------------------------------------------------
    def shift_state(self):
        if self.shift and datetime.datetime.now() - self.shift_opened > datetime.timedelta(hours=24):
            return 2
        return self.shift

    @staticmethod
    def date(t):
        return t.strftime('%Y-%m-%d') if t else ''

    def first(self, kind):
        q = self.queues[kind]
        return (q[0][0], self.date(q[0][1]), q[0][1].strftime('%H:%M')) if q else (0, '', '')

    def host(self, name):
        return f"<OK {name}='{self.args.fdo_host}' PORT='{self.args.fdo_port + ('OFD', 'OISM', 'OKP').index(name)}'" + (" CLIENT='1'/>" if name == 'OFD' else '/>')

    # --- commands ------------------------------------------------------------------------
    def handle(self, text):
        m = re.match(r"\s*<\s*([A-Za-z]+)((?:\s+\w+\s*=\s*(?:'[^']*'|\"[^\"]*\"))*)\s*/?>", text)
        if not m:
            return WRONG
        tag = m.group(1).upper()
        attrs = {k.upper(): v1 or v2 for k, v1, v2 in re.findall(r"(\w+)\s*=\s*(?:'([^']*)'|\"([^\"]*)\")", m.group(2))}
        body = re.sub(rf'</\s*{m.group(1)}\s*>\s*$', '', text[m.end():], flags=re.I).strip()
        first = next(iter(attrs), '')
        fn = getattr(self, f'cmd_{tag}_{first}', None) or getattr(self, f'cmd_{tag}', None)
        return fn(attrs.get(first, '').upper(), attrs, body) if fn else WRONG

    def cmd_GET_VER(self, v, a, b):
        return f"<OK VER='{self.args.ver}' MAC='{self.args.mac}' SERIAL='{self.args.serial}'/>"

    def cmd_GET_DATE(self, v, a, b):
        now = datetime.datetime.now()
        return f"<OK DATE='{now:%Y-%m-%d}' TIME='{now:%H:%M:%S}'/>"

    def cmd_GET_INFO(self, v, a, b):
        if v == '0':
            no, d, t = self.first('OFD')
            return f"<OK STATE='{self.shift_state()}'><OFD COUNT='{len(self.queues['OFD'])}' DATE='{d}' TIME='{t}'/></OK>"
        if v == 'F':
            return f"<OK FN='{self.fn}' VALID='{self.date(self.started + datetime.timedelta(days=1095))}'/>"
        if v == 'O':
            no, d, t = self.first('OFD')
            return f"<OK FN='{self.fn}' COUNT='{len(self.queues['OFD'])}' FIRST='{no}' DATE='{d}' TIME='{t}'/>"
        if v == 'N':
            no, d, t = self.first('OISM')
            return f"<OK PENDING='{len(self.queues['OISM'])}' CURRENT='{no}' DATE='{d}' TIME='{t}'/>"
        if v == 'K':
            return f"<OK NeedUpdate='{1 if self.queues['OKP'] else 0}'/>"
        return WRONG

    def cmd_GET_REG(self, v, a, b):
        r = self.reg
        return (f"<OK DATE='{self.date(self.started)}' T1041='{r['T1041']}' T1018='{r['T1018']}' T1037='{r['T1037']}'"
                f" T1077='{zlib.crc32(r['T1037'].encode()) % 10**10}'><T1009>{r['T1009']}</T1009>"
                f"<T1187>{r['T1187']}</T1187><T1048>{r['T1048']}</T1048></OK>")

    def cmd_GETLIC(self, v, a, b):
        # The register holds no licence until one is set (nothing hands one over on the bench).
        return "<OK/>"

    def cmd_GET_OFD(self, v, a, b):
        return self.host('OFD')

    def cmd_GET_OISM(self, v, a, b):
        return self.host('OISM')

    def cmd_GET_OKP(self, v, a, b):
        return self.host('OKP')

    def cmd_GET_PRINTER(self, v, a, b):
        return "<OK PRINTER='1' PAPER='80'/>"

    def cmd_DEVICE_JOB(self, v, a, b):
        if v != '6':
            return "<OK/>"
        if not (self.flash and self.flash['ok']):
            return WRONG
        img = bytes(self.flash['img'][:self.flash['got']])
        ver = re.search(rb'\d+\.\d+\.\d+', img[:64])
        self.log(f"install FW image {len(img)} bytes CRC32={zlib.crc32(img):08X}" + (f" version {ver.group().decode()}" if ver else ''))
        if ver:
            self.args.ver = ver.group().decode()
        self.flash = None
        return "<OK/>"

    def cmd_SET_CASHIER(self, v, a, b):
        self.cashier = (a.get('CASHIER'), a.get('INN', ''))
        return "<OK/>"

    def cmd_DO_SHIFT(self, v, a, b):
        if v not in ('OPEN', 'CLOSE') or self.doc:
            return err(22, 'Открыт документ') if self.doc else WRONG
        self.shift, self.shift_opened = (1, datetime.datetime.now()) if v == 'OPEN' else (0, None)
        return f"<OK FD='{self.fiscal_doc()}'/>"

    def cmd_DO_CHECK(self, v, a, b):
        if v in ('TXT', 'OPEN', 'CORR'):
            if self.doc:
                return err(22, 'Открыт документ')
            self.doc = {'kind': v, 'lines': [], 'marks': []}
            return "<OK/>"
        if not self.doc or v not in ('CLOSE', 'END', 'CANCEL'):
            return WRONG
        doc, self.doc = self.doc, None
        if v == 'CANCEL':
            return "<OK/>"
        self.printed = doc['lines']
        if doc['kind'] == 'TXT':
            return "<OK/>"
        no = self.fiscal_doc()
        if not doc['marks']:
            return f"<OK FD='{no}'/>"
        self.oism_no += 1
        self.queue('OISM', self.oism_no, b''.join(doc['marks']))
        return f"<OK FD='{no}' T2107='0'/>"

    def cmd_ADD(self, v, a, b):
        if not self.doc:
            return WRONG
        t = re.search(r'<TEXT>(.*?)</TEXT>', b, re.S)
        self.doc['lines'].append(t.group(1) if t else ' '.join(f"{k}={x}" for k, x in a.items()))
        return "<OK/>"

    def cmd_PRINT(self, v, a, b):
        for line in self.printed:
            self.log(f'printed: {line}')
        self.printed = []
        return "<OK/>"

    # --- marking -------------------------------------------------------------------------
    def km_of(self, b):
        m = re.search(r'<KM>([0-9A-Fa-f]+)</KM>', b)
        return bytes.fromhex(m.group(1)) if m and len(m.group(1)) % 2 == 0 else None

    def cmd_DO_MARK(self, v, a, b):
        if v == 'GET':
            self.km, self.t2106 = self.km_of(b), None
            return "<OK Ext='1' T2004='0x03' RES='0'/>" if self.km else WRONG
        if v == 'REQ':
            km = self.km_of(b) or self.km
            if not km:
                return WRONG
            return f"<OK Ext='1' T2004='0x03' RES='0'>{self.packet(SIG_OISM, km).hex().upper()}</OK>"
        if v == 'LOAD':
            data = bytes.fromhex(b) if re.fullmatch(r'(?:[0-9A-Fa-f]{2})+', b) else b''
            self.log(f'MARK answer loaded: {len(data)} bytes {data.hex().upper()}')
            if not data.startswith(SIG_OISM):
                return WRONG
            self.t2106 = '0x0F'
            return "<OK T2005='0x0A' T2105='0' T2106='0x0F' T2100='0'/>"
        if v == 'TRY':
            return "<OK/>"
        if v == 'SAVE':
            return f"<OK T2106='{self.t2106 or '0x03'}'/>"
        if v == 'SET':
            km = self.km_of(b)
            if not (km and self.doc):
                return WRONG
            self.doc['marks'].append(km)
            return "<OK/>"
        return WRONG

    # --- ENCRYPT / DECRYPT: a reversible transform (base64 of the reversed bytes) ---------
    def cmd_ENCRYPT(self, v, a, b):
        d = re.search(r'<DATA>([^<]*)</DATA>', b)
        if not d:
            return WRONG
        out = base64.b64encode(d.group(1).encode('cp1251')[::-1]).decode()
        return f"<OK TYPE='{a.get('TYPE', '')}'><DATA>{out}</DATA></OK>"

    def cmd_DECRYPT(self, v, a, b):
        d = re.search(r'<DATA>([^<]*)</DATA>', b)
        try:
            out = base64.b64decode(d.group(1), validate=True)[::-1].decode('cp1251')
        except Exception:
            return WRONG
        return f"<OK TYPE='{a.get('TYPE', '')}'><DATA>{out}</DATA></OK>"

    # --- OFD / OISM / OKP exchange -------------------------------------------------------
    def exchange(self, kind, v, a, b):
        q = self.queues[kind]
        if v == 'BEGIN':
            return f"<OK LENGTH='{len(q[0][2]) if q else 0}'/>"
        if v == 'READ':
            if kind == 'OKP':
                return f"<OK LENGTH='{len(q[0][2])}'>{q[0][2].hex().upper()}</OK>" if q else "<OK LENGTH='0'/>"
            if not q:
                return WRONG
            off, n = int(a.get('OFFSET', 0)), int(a.get('LENGTH', 0))
            part = q[0][2][off:off + n]
            return f"<OK LENGTH='{len(part)}'>{part.hex().upper()}</OK>"
        if v == 'END':
            return "<OK/>"
        if v == 'LOAD':
            data = bytes.fromhex(b) if re.fullmatch(r'(?:[0-9A-Fa-f]{2})*', b) else None
            if not data or len(data) != int(a.get('LENGTH', -1)):
                return WRONG
            no = q.pop(0)[0] if q else None
            self.log(f'{kind} answer loaded for notice #{no}: {len(data)} bytes {data.hex().upper()}')
            return "<OK/>"
        return WRONG

    def cmd_DO_OFD(self, v, a, b):
        return self.exchange('OFD', v, a, b)

    def cmd_DO_OISM(self, v, a, b):
        return self.exchange('OISM', v, a, b)

    def cmd_DO_OKP(self, v, a, b):
        return self.exchange('OKP', v, a, b)

    # --- firmware ------------------------------------------------------------------------
    def cmd_FLASH(self, v, a, b):
        n, off = int(a.get('LENGTH', 0)), int(a.get('OFFSET', 0))
        if v == '1':
            self.flash = {'len': n, 'crc': int(a.get('CRC32', '0'), 16), 'img': bytearray(n), 'got': 0, 'ok': False}
            return "<OK/>"
        f = self.flash
        if not f:
            return WRONG
        if v == '2':
            data = bytes.fromhex(b) if re.fullmatch(r'(?:[0-9A-Fa-f]{2})+', b) else b''
            if len(data) != n or off + n > f['len']:
                return WRONG
            f['img'][off:off + n] = data
            f['got'] = max(f['got'], off + n)
            return "<OK/>"
        if v == '3':
            return "<OK/>"
        if v == '4':
            img = bytes(f['img'][:f['got']])
            crc = zlib.crc32(img)
            f['ok'] = f['got'] == f['len'] and crc == f['crc']
            self.log(f"FW image received: {len(img)} of {f['len']} bytes CRC32={crc:08X} expected {f['crc']:08X}")
            return f"<OK FLASH='{'0x01' if f['ok'] else '0x00'}' LENGTH='{len(img)}' MARK='DEADBEEF' CRC32='{crc:08X}'/>"
        return WRONG


def main():
    p = argparse.ArgumentParser(description='Fiscal register stand-in on a pty.')
    p.add_argument('--link', required=True, help='path to link to the pty slave, e.g. /dev/ttyUSB0')
    p.add_argument('--mac', required=True)
    p.add_argument('--serial', required=True)
    p.add_argument('--ver', required=True)
    p.add_argument('--log', help='log file (default stderr)')
    p.add_argument('--fdo-host', default='127.0.0.1', help='OFD/OISM/OKP operator host')
    p.add_argument('--fdo-port', type=int, default=0, help='OFD operator port; OISM and OKP take the next two')
    p.add_argument('--notices', type=int, default=0, help='notices of each kind queued at start')
    a = p.parse_args()

    out = open(a.log, 'a', encoding='utf-8') if a.log else sys.stderr

    def log(msg):
        out.write(f"{datetime.datetime.now():%Y-%m-%d %H:%M:%S.%f}"[:-3] + f' {msg}\n')
        out.flush()

    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.islink(a.link):
        os.unlink(a.link)
    os.symlink(os.ttyname(slave), a.link)
    atexit.register(lambda: os.path.islink(a.link) and os.unlink(a.link))
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    signal.signal(signal.SIGINT, lambda *_: sys.exit(0))

    reg = Register(a, log)
    signal.signal(signal.SIGUSR1, lambda *_: reg.queue_all())
    log(f'register SERIAL={a.serial} MAC={a.mac} VER={a.ver} on {a.link} -> {os.ttyname(slave)}, pid {os.getpid()}')

    buf = b''
    while True:
        try:
            if not select.select([master], [], [])[0]:
                continue
            buf += os.read(master, 65536)
        except InterruptedError:
            continue
        while True:
            start = buf.find(bytes([STX]))
            buf = buf[start:] if start >= 0 else b''
            # The frame ends at the first ETX after the header that the next byte checks (LRC);
            # the length field can exceed the payload when the sender dropped ETB bytes.
            end = next((i for i in range(3, len(buf) - 1) if buf[i] == ETX and buf[i + 1] == lrc(buf[:i + 1])), None)
            if end is None:
                if len(buf) > 3 and len(buf) >= buf[1] + buf[2] * 256 + 5:
                    log(f'bad frame: {buf.hex()}')
                    os.write(master, bytes([NAK]))
                    buf = b''
                break
            text = buf[3:end].decode('cp1251', 'replace')
            buf = buf[end + 2:]
            log('< ' + (text if len(text) <= 400 else text[:400] + f'... ({len(text)} chars)'))
            try:
                answer = reg.handle(text)
            except Exception as e:
                log(f'error: {e!r}')
                answer = WRONG
            log('> ' + answer)
            termios.tcflush(slave, termios.TCIFLUSH)  # drop an earlier answer nobody read
            os.write(master, answer_frame(answer.encode('cp1251')))


if __name__ == '__main__':
    main()
