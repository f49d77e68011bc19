#!/usr/bin/env python3
# Stand-in for the program's update site (not available here): answers GET /Home/GetVersion with
# the version given as the first argument; VersionValidator compares it with the program's version
# and offers the download when they differ.
# Usage: python3 stubs/UpdateServer/update_server.py VERSION [PORT]  (PORT 8085, as in UpdateSiteUrl)
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path != "/Home/GetVersion":
            self.send_error(404)
            return
        body = sys.argv[1].encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("localhost", int(sys.argv[2]) if len(sys.argv) > 2 else 8085), Handler).serve_forever()
