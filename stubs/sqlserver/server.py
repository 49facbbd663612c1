#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which can't run here.

Speaks enough TDS 7.4 for Mono's System.Data.SqlClient: PRELOGIN (encryption not supported, so
the client logs in without TLS), LOGIN7 with any user (Initial Catalog picks a MariaDB database
of that name, created when missing), SQL batches and RPC calls (sp_executesql and stored
procedures by name). The T-SQL runs on MariaDB through tsql.py; result sets carry their column
types, DONE carries row counts, failures come back as ERROR tokens.

    python3 stubs/sqlserver/server.py --port 1433 [--socket /run/mysqld/mysqld.sock]
"""
import argparse
import datetime
import decimal
import socketserver
import struct

import pymysql
from pymysql.constants import FIELD_TYPE

import tsql

COLLATION = b'\x09\x04\xd0\x00\x34'  # SQL_Latin1_General_CP1_CI_AS
PLP_NULL = b'\xff' * 8
DONE_MORE, DONE_ERROR, DONE_COUNT = 0x01, 0x02, 0x10
INTEGER_TYPES = (FIELD_TYPE.TINY, FIELD_TYPE.SHORT, FIELD_TYPE.LONG, FIELD_TYPE.INT24, FIELD_TYPE.YEAR)
TEXT_TYPES = (FIELD_TYPE.VARCHAR, FIELD_TYPE.VAR_STRING, FIELD_TYPE.STRING, FIELD_TYPE.TINY_BLOB,
              FIELD_TYPE.MEDIUM_BLOB, FIELD_TYPE.LONG_BLOB, FIELD_TYPE.BLOB)


def ucs2(s):
    return s.encode('utf-16-le')


def b_varchar(s):
    return struct.pack('<B', len(s)) + ucs2(s)


def us_varchar(s):
    return struct.pack('<H', len(s)) + ucs2(s)


def plp(data):
    if data is None:
        return PLP_NULL
    out = struct.pack('<Q', len(data))
    if data:
        out += struct.pack('<I', len(data)) + data
    return out + b'\x00\x00\x00\x00'


def done(token, status, count=None):
    if count is not None:
        status |= DONE_COUNT
    return struct.pack('<BHHQ', token, status, 0, count or 0)


def error(message, number=50000):
    body = struct.pack('<iBB', number, 1, 16) + us_varchar(message) + b_varchar('') + b_varchar('') + struct.pack('<i', 1)
    return b'\xaa' + struct.pack('<H', len(body)) + body


# ------------------------------------------------------------------------------ values out ----

def column(desc, field):
    """TDS type of a MariaDB result column: (TYPE_INFO bytes, value encoder)."""
    code = desc[1]
    if code in INTEGER_TYPES:
        return b'\x26\x04', lambda v: b'\x00' if v is None else b'\x04' + struct.pack('<i', int(v))
    if code == FIELD_TYPE.LONGLONG:
        return b'\x26\x08', lambda v: b'\x00' if v is None else b'\x08' + struct.pack('<q', int(v))
    if code in (FIELD_TYPE.DECIMAL, FIELD_TYPE.NEWDECIMAL):
        scale = desc[5] or 0

        def dec(v):
            if v is None:
                return b'\x00'
            n = int((decimal.Decimal(v) * (10 ** scale)).to_integral_value())
            return b'\x11' + (b'\x01' if n >= 0 else b'\x00') + abs(n).to_bytes(16, 'little')
        return b'\x6a\x11' + struct.pack('<BB', 38, scale), dec
    if code in (FIELD_TYPE.FLOAT, FIELD_TYPE.DOUBLE):
        return b'\x6d\x08', lambda v: b'\x00' if v is None else b'\x08' + struct.pack('<d', float(v))
    if code in (FIELD_TYPE.DATETIME, FIELD_TYPE.TIMESTAMP):
        def dt(v):
            if v is None:
                return b'\x00'
            days = (v.date() - datetime.date(1900, 1, 1)).days
            ticks = round((v.hour * 3600 + v.minute * 60 + v.second + v.microsecond / 1e6) * 300)
            return b'\x08' + struct.pack('<iI', days, min(ticks, 300 * 86400 - 1))
        return b'\x6f\x08', dt
    if code in (FIELD_TYPE.DATE, FIELD_TYPE.NEWDATE):
        return b'\x28', lambda v: b'\x00' if v is None else b'\x03' + (v - datetime.date(1, 1, 1)).days.to_bytes(3, 'little')
    if code == FIELD_TYPE.BIT:
        return b'\x68\x01', lambda v: b'\x00' if v is None else b'\x01' + (b'\x01' if int.from_bytes(v, 'big') else b'\x00')
    if code in TEXT_TYPES and field.charsetnr == 63:
        return b'\xa5\xff\xff', lambda v: plp(None if v is None else bytes(v))
    return b'\xe7\xff\xff' + COLLATION, lambda v: plp(None if v is None else ucs2(v if isinstance(v, str) else str(v)))


def result_set(cur):
    fields = cur._result.fields
    columns = [column(d, f) for d, f in zip(cur.description, fields)]
    out = [b'\x81', struct.pack('<H', len(columns))]
    for (type_info, _), d in zip(columns, cur.description):
        out.append(struct.pack('<IH', 0, 0x0001 | 0x0008) + type_info + b_varchar(d[0]))
    rows = cur.fetchall()
    for row in rows:
        out.append(b'\xd1')
        out.extend(enc(v) for (_, enc), v in zip(columns, row))
    return b''.join(out), len(rows)


# ------------------------------------------------------------------------------- values in ----

class Reader(object):
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def plp(self):
        total = self.unpack('<Q')
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        parts = []
        while True:
            n = self.unpack('<I')
            if n == 0:
                return b''.join(parts)
            parts.append(self.take(n))

    def value(self):
        """One RPC parameter value with its TYPE_INFO."""
        t = self.unpack('<B')
        if t in (0x26, 0x68, 0x6d, 0x6f, 0x24):
            self.take(1)
            n = self.unpack('<B')
            raw = self.take(n)
            if not n:
                return None
            if t == 0x26:
                return int.from_bytes(raw, 'little', signed=True)
            if t == 0x68:
                return raw != b'\x00'
            if t == 0x6d:
                return struct.unpack('<d' if n == 8 else '<f', raw)[0]
            if t == 0x6f:
                days, ticks = struct.unpack('<iI', raw) if n == 8 else struct.unpack('<HH', raw)
                ticks = ticks * 300 * 60 if n == 4 else ticks
                return datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, seconds=ticks / 300.0)
            return str(raw.hex())
        if t in (0x6a, 0x6c):
            self.take(2)
            scale = self.unpack('<B')
            n = self.unpack('<B')
            if not n:
                return None
            raw = self.take(n)
            value = decimal.Decimal(int.from_bytes(raw[1:], 'little')).scaleb(-scale)
            return value if raw[0] else -value
        if t == 0x28:
            n = self.unpack('<B')
            return datetime.date(1, 1, 1) + datetime.timedelta(days=int.from_bytes(self.take(n), 'little')) if n else None
        if t in (0x29, 0x2a, 0x2b):
            scale = self.unpack('<B')
            n = self.unpack('<B')
            raw = self.take(n)
            if not n:
                return None
            tlen = {0: 3, 1: 3, 2: 3, 3: 4, 4: 4}.get(scale, 5)
            seconds = int.from_bytes(raw[:tlen], 'little') / float(10 ** scale)
            if t == 0x29:
                return str(datetime.timedelta(seconds=seconds))
            day = datetime.datetime(1, 1, 1) + datetime.timedelta(days=int.from_bytes(raw[tlen:tlen + 3], 'little'))
            return day + datetime.timedelta(seconds=seconds)
        if t in (0xe7, 0xa7, 0xef, 0xaf, 0xa5, 0xad):
            maxlen = self.unpack('<H')
            if t in (0xe7, 0xa7, 0xef, 0xaf):
                self.take(5)
            if maxlen == 0xFFFF:
                raw = self.plp()
            else:
                n = self.unpack('<H')
                raw = None if n == 0xFFFF else self.take(n)
            if raw is None or t in (0xa5, 0xad):
                return raw
            return raw.decode('utf-16-le') if t in (0xe7, 0xef) else raw.decode('latin-1')
        raise tsql.TsqlError('The stand-in does not take parameters of TDS type 0x%02x.' % t)


# -------------------------------------------------------------------------------- sessions ----

class Handler(socketserver.BaseRequestHandler):
    socket_path = '/run/mysqld/mysqld.sock'

    def read_message(self):
        data, kind = b'', None
        while True:
            header = self.recv_exact(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            data += self.recv_exact(length - 8)
            if status & 0x01:
                return kind, data

    def recv_exact(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, kind, payload):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for n, chunk in enumerate(chunks):
            last = n == len(chunks) - 1
            self.request.sendall(struct.pack('>BBHHBB', kind, 1 if last else 0, len(chunk) + 8, 0, (n + 1) % 256, 0) + chunk)

    def handle(self):
        self.packet_size, self.db = 4096, None
        try:
            while True:
                kind, data = self.read_message()
                if kind is None:
                    return
                if kind == 0x12:
                    self.prelogin()
                elif kind == 0x10:
                    self.login(data)
                elif kind == 0x01:
                    text = self.skip_headers(data).decode('utf-16-le')
                    out, failed = self.respond(lambda s: s.run_batch(text), 0xfd)
                    self.send(0x04, b''.join(out) + done(0xfd, DONE_ERROR if failed else 0))
                elif kind == 0x03:
                    self.rpc(self.skip_headers(data))
                elif kind == 0x06:
                    self.send(0x04, done(0xfd, 0x20))
        finally:
            if self.db:
                self.db.close()

    @staticmethod
    def skip_headers(data):
        return data[struct.unpack('<I', data[:4])[0]:]

    def prelogin(self):
        options = [(0, b'\x0f\x00\x07\xd0\x00\x00'), (1, b'\x02'), (2, b'\x00'), (3, b'\x00\x00\x00\x00'), (4, b'\x00')]
        offset = len(options) * 5 + 1
        head, body = b'', b''
        for token, value in options:
            head += struct.pack('>BHH', token, offset + len(body), len(value))
            body += value
        self.send(0x04, head + b'\xff' + body)

    def login(self, data):
        self.packet_size = max(512, min(struct.unpack('<I', data[8:12])[0], 32767))
        ib, cch = struct.unpack('<HH', data[68:72])
        database = data[ib:ib + cch * 2].decode('utf-16-le') or 'master'
        try:
            self.db = pymysql.connect(unix_socket=self.socket_path, user='root', autocommit=True, charset='utf8mb4')
            cur = self.db.cursor()
            cur.execute("SET SESSION sql_mode = 'NO_BACKSLASH_ESCAPES,ANSI_QUOTES,NO_ENGINE_SUBSTITUTION'")
            cur.execute('CREATE DATABASE IF NOT EXISTS `%s`' % database.replace('`', ''))
            cur.execute('USE `%s`' % database.replace('`', ''))
            for sql in tsql.SETUP_SQL:
                cur.execute(sql)
        except pymysql.MySQLError as e:
            self.send(0x04, error('Login failed: %s' % e, 18456) + done(0xfd, DONE_ERROR))
            return
        ack = struct.pack('<B', 1) + b'\x74\x00\x00\x04' + b_varchar('Microsoft SQL Server') + b'\x0f\x00\x07\xd0'
        env_db = struct.pack('<B', 1) + b_varchar(database) + b_varchar('master')
        env_size = struct.pack('<B', 4) + b_varchar(str(self.packet_size)) + b_varchar('4096')
        env_coll = struct.pack('<BB', 7, 5) + COLLATION + b'\x00'
        tokens = b''.join(b'\xe3' + struct.pack('<H', len(e)) + e for e in (env_db, env_coll, env_size))
        self.send(0x04, tokens + b'\xad' + struct.pack('<H', len(ack)) + ack + done(0xfd, 0))

    def respond(self, work, done_token):
        """Runs work on a tsql.Session; sends its result sets and DONE tokens, or the error."""
        out = []

        def sink(kind, item):
            if kind == 'rows':
                data, count = result_set(item)
                out.append(data + done(done_token, DONE_MORE, count))
            else:
                out.append(done(done_token, DONE_MORE, item))
        try:
            work(tsql.Session(self.db, sink))
            failed = False
        except (tsql.TsqlError, pymysql.MySQLError, KeyError, IndexError, ValueError, StopIteration) as e:
            message = e.args[1] if isinstance(e, pymysql.MySQLError) and len(e.args) > 1 else str(e)
            out.append(error(message or type(e).__name__))
            failed = True
        return out, failed

    def rpc(self, data):
        r = Reader(data)
        n = r.unpack('<H')
        name = 'sp_executesql' if n == 0xFFFF and r.unpack('<H') == 10 else r.take(n * 2).decode('utf-16-le')
        r.take(2)
        params = []
        while r.pos < len(data) and data[r.pos] not in (0x80, 0xff):
            pname = r.take(r.unpack('<B') * 2).decode('utf-16-le')
            r.take(1)
            params.append((pname, r.value()))
        if name.lower() == 'sp_executesql':
            stmt, decl = params[0][1], params[1][1] if len(params) > 1 else ''
            work = lambda s: s.executesql(stmt, decl, [('@' + p.lstrip('@'), v) for p, v in params[2:]])
        else:
            proc = name.split('.')[-1].strip('[]')
            work = lambda s: s.call(proc, [(p or None, v) for p, v in params])
        out, failed = self.respond(work, 0xff)
        tail = struct.pack('<Bi', 0x79, 1 if failed else 0) + done(0xfe, DONE_ERROR if failed else 0)
        self.send(0x04, b''.join(out) + tail)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    parser = argparse.ArgumentParser(description='SQL Server stand-in on MariaDB')
    parser.add_argument('--port', type=int, default=1433)
    parser.add_argument('--socket', default=Handler.socket_path, help='MariaDB socket (reached as root)')
    args = parser.parse_args()
    Handler.socket_path = args.socket
    server = Server(('127.0.0.1', args.port), Handler)
    print('SQL Server stand-in on 127.0.0.1:%d' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
