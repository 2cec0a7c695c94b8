"""Stand-in for the ATK3 Audio device's web server: python3 atk3_device.py PORT.
Serves stubs/pages/ on 127.0.0.1:PORT to an HTTP basic login for the user admin (the password is
not checked); 401 without it, 404 for a page it does not have."""
import base64
import http.server
import os
import sys

PAGES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "pages")


class Device(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        login = self.headers.get("Authorization", "")
        if not login.startswith("Basic ") or not base64.b64decode(login[6:]).startswith(b"admin:"):
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="ATK3"')
            self.end_headers()
            return
        path = os.path.join(PAGES, os.path.basename(self.path))
        if not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            page = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(page)))
        self.end_headers()
        self.wfile.write(page)


http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Device).serve_forever()
