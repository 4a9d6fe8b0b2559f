#!/usr/bin/python3
"""Stand-in for SQL Server, which can't be had here: a small TDS 7.4 server for System.Data.SqlClient.

It logs each client into PostgreSQL with the user, password and database of its LOGIN7, and runs
each RPC (a stored procedure call) as the PostgreSQL function of the same name:
SELECT * FROM procedure(name => value, ...). It speaks only what the project's calls need:
PRELOGIN without TLS, LOGIN7, RPC by procedure name, result rows, output parameters and errors.
Settings: TDS_PORT (default 1433); PostgreSQL's address from PGHOST and PGPORT (default 127.0.0.1)."""
import datetime, decimal, os, re, socketserver, struct
import psycopg2

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)
PRELOGIN = struct.pack('>BHHBHHB', 0, 11, 6, 1, 17, 1, 0xFF) + bytes([15, 0, 7, 0xD0, 0, 0]) + b'\x02'


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def token(kind, body):
    return struct.pack('<BH', kind, len(body)) + body


def done(kind=0xFD, status=0, count=0):
    return struct.pack('<BHHQ', kind, status, 0xC1 if status & 0x10 else 0, count)


def error(message, number=50000):
    body = struct.pack('<iBBH', number, 1, 16, len(message)) + message.encode('utf-16-le')
    return token(0xAA, body + b_varchar('') + b_varchar('') + struct.pack('<i', 0)) + done(status=2)


def datetimn(value):
    if not isinstance(value, datetime.datetime):
        value = datetime.datetime.combine(value, datetime.time())
    delta = value.replace(tzinfo=None) - EPOCH
    return b'\x08' + struct.pack('<iI', delta.days, round((delta.seconds + delta.microseconds / 1e6) * 300))


def plp(value):
    data = str(value).encode('utf-16-le')
    return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\0\0\0\0'


def column(oid, values):
    """TYPE_INFO, value encoder and null value of a result column of PostgreSQL type oid."""
    if oid in (20, 21, 23):
        size = 8 if oid == 20 else 4
        return bytes([0x26, size]), lambda v: bytes([size]) + v.to_bytes(size, 'little', signed=True), b'\0'
    if oid == 16:
        return b'\x68\x01', lambda v: bytes([1, v]), b'\0'
    if oid == 1700:
        scale = max([-v.as_tuple().exponent for v in values if v is not None] + [0])
        return (bytes([0x6A, 17, 38, scale]),
                lambda v: bytes([17, v >= 0]) + abs(int(v.scaleb(scale))).to_bytes(16, 'little'), b'\0')
    if oid in (1082, 1114, 1184):
        return b'\x6F\x08', datetimn, b'\0'
    return b'\xE7\xFF\xFF' + COLLATION, plp, b'\xFF' * 8


class Reader:
    def __init__(self, data, pos):
        self.data, self.pos = data, pos

    def take(self, size):
        self.pos += size
        return self.data[self.pos - size:self.pos]

    def number(self, fmt):
        return struct.unpack('<' + fmt, self.take(struct.calcsize(fmt)))[0]

    def text(self, chars):
        return self.take(2 * chars).decode('utf-16-le')

    def parameter(self):
        name, status, kind = self.text(self.number('B')), self.number('B'), self.number('B')
        if kind == 0xE7:
            size = self.number('H')
            self.take(5)  # collation
            if size != 0xFFFF:
                size = self.number('H')
                return name, status, None if size == 0xFFFF else self.text(size // 2)
            total, data = self.number('Q'), b''
            while total != 0xFFFFFFFFFFFFFFFF:
                chunk = self.number('I')
                if not chunk:
                    return name, status, data.decode('utf-16-le')
                data += self.take(chunk)
            return name, status, None
        if kind not in (0x26, 0x68, 0x6A, 0x6C, 0x6F):
            raise ValueError('parameter %s: type 0x%02X is not supported' % (name, kind))
        self.take(3 if kind in (0x6A, 0x6C) else 1)
        scale = self.data[self.pos - 1]
        raw = self.take(self.number('B'))
        if not raw:
            return name, status, None
        if kind == 0x26:
            return name, status, int.from_bytes(raw, 'little', signed=True)
        if kind == 0x68:
            return name, status, bool(raw[0])
        if kind == 0x6F:
            days, ticks = struct.unpack('<iI', raw)
            return name, status, EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
        value = int.from_bytes(raw[1:], 'little') * (1 if raw[0] else -1)
        return name, status, decimal.Decimal(value).scaleb(-scale)


class Session(socketserver.BaseRequestHandler):
    def handle(self):
        self.db, self.size = None, 4096
        try:
            while True:
                kind, data = self.receive()
                if kind == 0x12:
                    self.send(PRELOGIN)
                elif kind == 0x10:
                    self.login(data)
                elif kind == 0x03:
                    self.send(self.rpc(data))
                else:
                    self.send(error('TDS message type 0x%02X is not supported' % kind))
        except ConnectionError:
            pass
        finally:
            if self.db:
                self.db.close()

    def read(self, size):
        data = b''
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise ConnectionError('closed')
            data += chunk
        return data

    def receive(self):
        """One request, joined from its packets: (message type, data)."""
        data = b''
        while True:
            kind, status, length = struct.unpack('>BBH', self.read(8)[:4])
            data += self.read(length - 8)
            if status & 0x01:
                return kind, data

    def send(self, data):
        step = self.size - 8
        parts = [data[i:i + step] for i in range(0, len(data), step)]
        for number, part in enumerate(parts, 1):
            status = 1 if number == len(parts) else 0
            self.request.sendall(struct.pack('>BBHHBB', 4, status, len(part) + 8, 0, number % 256, 0) + part)

    def login(self, data):
        def field(offset):
            start, chars = struct.unpack_from('<HH', data, offset)
            return data[start:start + 2 * chars]
        user, database = field(40).decode('utf-16-le'), field(68).decode('utf-16-le')
        password = bytes((b ^ 0xA5) >> 4 | ((b ^ 0xA5) & 0x0F) << 4 for b in field(44)).decode('utf-16-le')
        try:
            self.db = psycopg2.connect(dbname=database, user=user, password=password)
            self.db.autocommit = True
        except psycopg2.Error:
            self.send(error("Login failed for user '%s'." % user, 18456))
            raise ConnectionError
        size = struct.unpack_from('<I', data, 8)[0] or 4096
        version = b'\x01\x74\x00\x00\x04' + b_varchar('Kafaala TDS') + bytes([15, 0, 7, 0xD0])
        self.send(token(0xE3, b'\x01' + b_varchar(database) + b_varchar('master'))
                  + token(0xE3, b'\x07\x05' + COLLATION + b'\0') + token(0xAD, version)
                  + token(0xE3, b'\x04' + b_varchar(str(size)) + b_varchar(str(self.size))) + done())
        self.size = size

    def rpc(self, data):
        reader = Reader(data, struct.unpack_from('<I', data)[0])
        try:
            procedure = reader.text(reader.number('H'))
            reader.number('H')
            parameters = []
            while reader.pos < len(data):
                parameters.append(reader.parameter())
            inputs = [(name[1:], value) for name, status, value in parameters if not status & 0x03]
            if not all(re.fullmatch(r'\w+', name) for name in [procedure] + [n for n, v in inputs]):
                raise ValueError('a procedure or parameter name is not a plain name')
            with self.db.cursor() as cursor:
                cursor.execute('SELECT * FROM %s(%s)' % (procedure, ', '.join(n + ' => %s' for n, v in inputs)),
                               [value for name, value in inputs])
                rows, names = cursor.fetchall(), [c.name.lower() for c in cursor.description]
                columns = [column(c.type_code, [row[i] for row in rows]) for i, c in enumerate(cursor.description)]
            reply = [struct.pack('<BH', 0x81, len(columns))] + [
                struct.pack('<IH', 0, 1) + info + b_varchar(c.name) for c, (info, _, _) in zip(cursor.description, columns)]
            for row in rows:
                reply.append(b'\xD1' + b''.join(null if v is None else encode(v) for v, (_, encode, null) in zip(row, columns)))
            reply.append(done(0xFF, 0x11, len(rows)) + struct.pack('<Bi', 0x79, 0))
            for ordinal, (name, status, value) in enumerate(parameters):
                if status & 0x01:
                    i = names.index(name[1:].lower())
                    info, encode, null = columns[i]
                    value = rows[0][i] if rows else None
                    reply.append(struct.pack('<BH', 0xAC, ordinal) + b_varchar(name) + b'\x01' + struct.pack('<IH', 0, 1)
                                 + info + (null if value is None else encode(value)))
            return b''.join(reply) + done(0xFE)
        except (psycopg2.Error, ValueError) as e:
            return error(str(getattr(getattr(e, 'diag', None), 'message_primary', None) or e).strip())


if __name__ == '__main__':
    os.environ.setdefault('PGHOST', '127.0.0.1')
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', int(os.environ.get('TDS_PORT', 1433))), Session)
    server.serve_forever()
