#!/usr/bin/env python3
"""Stand-in for SQL Server, not a database: just enough TDS 7.4 for System.Data.SqlClient on
127.0.0.1:1433, running the two procedures on rows in memory. `sqlserver.py COMMAND...` serves
while COMMAND runs and exits with its code; alone it serves until stopped."""
import datetime, socketserver, struct, subprocess, sys, threading

COLLATION = bytes.fromhex('0904d00034')
users, groups, lock = {}, set(), threading.Lock()

def text(s): return s.encode('utf-16-le')
def done(kind=0xFD): return struct.pack('<BHHQ', kind, 0, 0, 0)

def run(proc, p):
    with lock:
        if proc == 'spUsers_InsertUpdateUser':
            if any(u['@UserName'] == p['@UserName'] for i, u in users.items() if i != p['@UserID']):
                return 'User name taken'
            users[p['@UserID']] = p
        elif proc == 'spUsers_AddUserToGroup':
            if p['@aUserID'] not in users:
                return 'No such user'
            groups.add((p['@aUserID'], p['@aGroupID']))
        else:
            return 'Could not find stored procedure ' + proc

def value(kind, raw):
    if kind == 0x6F:  # DATETIMN: days since 1900, then 1/300 seconds
        days, ticks = struct.unpack('<iI', raw)
        return datetime.datetime(1900, 1, 1) + datetime.timedelta(days, ticks / 300)
    return int.from_bytes(raw, 'little', signed=True)  # INTN, BITN

def rpc(b):
    i = struct.unpack_from('<I', b)[0] + 2  # past ALL_HEADERS and the name's length
    proc = b[i:i + 2 * b[i - 2]].decode('utf-16-le')
    i += 2 * b[i - 2] + 2
    params = {}
    while i < len(b):
        name = b[i + 1:i + 1 + 2 * b[i]].decode('utf-16-le')
        i += 2 + 2 * b[i]
        if b[i] == 0xE7:  # NVARCHAR
            n = struct.unpack_from('<H', b, i + 8)[0]
            params[name] = None if n == 0xFFFF else b[i + 10:i + 10 + n].decode('utf-16-le')
            i += 10 + n % 0xFFFF
        else:
            n = b[i + 2]
            params[name] = value(b[i], b[i + 3:i + 3 + n]) if n else None
            i += 3 + n
    print(proc, params, flush=True)
    error = run(proc, params)
    if error is None:
        return done(0xFE)
    column = struct.pack('<HIHBH', 1, 0, 1, 0xE7, 8000) + COLLATION + b'\0'
    return b'\x81' + column + b'\xd1' + struct.pack('<H', 2 * len(error)) + text(error) + done(0xFE)

class Connection(socketserver.StreamRequestHandler):
    def handle(self):
        while True:
            body, header = b'', b'\0\0'
            while not header[1] & 1:  # the last packet of a message has status bit 0
                header = self.rfile.read(8)
                if len(header) < 8:
                    return
                body += self.rfile.read(struct.unpack('>H', header[2:4])[0] - 8)
            if header[0] == 0x12:  # PRELOGIN: VERSION, and ENCRYPTION not supported
                reply = bytes.fromhex('00000b0006 0100110001 ff 100000000000 02')
            elif header[0] == 0x10:  # LOGIN7: ENVCHANGE collation, LOGINACK, DONE
                offset, length = struct.unpack_from('<HH', body, 68)
                print('login to', body[offset:offset + 2 * length].decode('utf-16-le'), flush=True)
                reply = (bytes.fromhex('e30800 0705') + COLLATION + b'\0' + bytes.fromhex('ad1a00 01 74000004 08')
                         + text('stand-in') + bytes(4) + done())
            elif header[0] == 0x03:
                reply = rpc(body)
            else:
                reply = done()
            self.request.sendall(struct.pack('>BBHHBB', 4, 1, 8 + len(reply), 0, 1, 0) + reply)

class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True

server = Server(('127.0.0.1', 1433), Connection)
if sys.argv[1:]:
    threading.Thread(target=server.serve_forever, daemon=True).start()
    sys.exit(subprocess.call(sys.argv[1:]))
server.serve_forever()
