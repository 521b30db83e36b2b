"""Stand-in for SQL Server: not Microsoft's server, but a small TDS 7.4 listener for the
library's tests and example. It runs each SQL batch on one SQLite database and answers
System.Data.SqlClient with the row count, the rows (every column as NVARCHAR) or an error.
Usage: python3 stubs/sqlserver.py PORT SCHEMA.sql"""
import socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(":memory:", check_same_thread=False)
lock = threading.Lock()


def text(value):
	return value.encode("utf-16-le")


def b_varchar(value):
	return bytes([len(value)]) + text(value)


def done(status, count=0):
	return struct.pack("<BHHQ", 0xFD, status, 0, count)


def error(message):
	body = struct.pack("<iBBH", 50000, 1, 16, len(message)) + text(message) + b_varchar("stub") + b_varchar("") + struct.pack("<i", 1)
	return struct.pack("<BH", 0xAA, len(body)) + body + done(0x02)


def prelogin():
	options = [(0, b"\x10\x00\x00\x00\x00\x00"), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
	header, data, offset = b"", b"", 5 * len(options) + 1
	for token, value in options:
		header += struct.pack(">BHH", token, offset + len(data), len(value))
		data += value
	return header + b"\xff" + data


def loginack():
	body = struct.pack(">BI", 1, 0x74000004) + b_varchar("stub") + b"\x10\x00\x00\x00"
	return struct.pack("<BH", 0xAD, len(body)) + body + done(0)


def batch(sql):
	try:
		with lock:
			cursor = db.execute(sql)
			rows = cursor.fetchall() if cursor.description else None
			db.commit()
	except sqlite3.Error as e:
		return error(str(e))
	if rows is None:
		return done(0x10, max(cursor.rowcount, 0))
	answer = struct.pack("<BH", 0x81, len(cursor.description))
	for column in cursor.description:
		answer += struct.pack("<IHBH", 0, 0x09, 0xE7, 8000) + bytes.fromhex("0904D00034") + b_varchar(column[0])
	for row in rows:
		answer += b"\xd1"
		for value in row:
			data = b"" if value is None else text(str(value))
			answer += b"\xff\xff" if value is None else struct.pack("<H", len(data)) + data
	return answer + done(0x10, len(rows))


class Handler(socketserver.BaseRequestHandler):
	def read(self, size):
		data = b""
		while len(data) < size:
			chunk = self.request.recv(size - len(data))
			if not chunk:
				raise EOFError
			data += chunk
		return data

	def handle(self):
		try:
			while True:
				message, status = b"", 0
				while not status & 0x01:
					kind, status, length = struct.unpack(">BBH", self.read(4))
					self.read(4)
					message += self.read(length - 8)
				if kind == 0x12:
					answer = prelogin()
				elif kind == 0x10:
					answer = loginack()
				elif kind == 0x01:
					skip = struct.unpack("<I", message[:4])[0]
					answer = batch(message[skip:].decode("utf-16-le"))
				else:
					answer = error("unsupported message type %d" % kind)
				for start in range(0, len(answer), 4088):
					part = answer[start:start + 4088]
					last = 0x01 if start + 4088 >= len(answer) else 0x00
					self.request.sendall(struct.pack(">BBHHBB", 0x04, last, len(part) + 8, 0, 1, 0) + part)
		except (EOFError, ConnectionError):
			pass


if __name__ == "__main__":
	db.executescript(open(sys.argv[2], encoding="utf-8").read())
	socketserver.ThreadingTCPServer.allow_reuse_address = True
	socketserver.ThreadingTCPServer.daemon_threads = True
	socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
