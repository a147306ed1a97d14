#!/usr/bin/env python3
"""Stand-in for the time server and the firmware server, for machines that can't reach them.

Serves on 127.0.0.1 at the port given as its first argument:
  /actualtime.cgi            time="<microseconds since 1970>" from this machine's clock
  /firmware?serial=<serial>  the latest firmware for that serial, from the SERIAL=VERSION
                             arguments after the port; 404 for a serial it doesn't know
Point the program at it with ATOMIC_TIME_SERVER=http://127.0.0.1:<port>/actualtime.cgi and
EMIT_FIRMWARE_SERVER=http://127.0.0.1:<port>/firmware.
"""
import http.server
import sys
import time
import urllib.parse

port = int(sys.argv[1])
firmware = dict(arg.split("=", 1) for arg in sys.argv[2:])


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        serial = urllib.parse.parse_qs(url.query).get("serial", [""])[0]
        if url.path == "/actualtime.cgi":
            self.reply(200, '<timestamp time="%d"/>' % (time.time_ns() // 1000))
        elif url.path == "/firmware" and serial in firmware:
            self.reply(200, firmware[serial])
        else:
            self.reply(404, "unknown")

    def reply(self, code, text):
        body = text.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
print("listening on 127.0.0.1:%d" % port, flush=True)
server.serve_forever()
