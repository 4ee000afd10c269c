#!/usr/bin/env python3
"""Stand-in for the maker's licence, trial and update servers: a small HTTP server on 127.0.0.1.

Activation and the trial always refuse (<NO_1>: invalid key, trial expired). The update check
answers the latest version as four lines (major, minor, patch, download link) read from the
version file it is given.

Usage: licence_server.py PORT VERSION_FILE   (port 0 picks a free one and prints it)
"""
import http.server
import sys


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        name = self.path.split("?")[0].rsplit("/", 1)[-1]
        if name == "updatecheck-mt2.php":
            with open(sys.argv[2]) as f:
                body = f.read()
        elif name in ("activate-mt2.php", "triallogin-mt2.php"):
            body = "<NO_1>"
        else:
            self.send_error(404)
            return
        data = body.encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


server = http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
print(server.server_address[1], flush=True)
server.serve_forever()
