#!/usr/bin/env python3
"""Stand-in for the AdShield licence web service, for trying the app and for the tests.

It answers the two form-encoded POSTs that LicenseClient sends and always refuses the licence:
no request ever gets "active": true. Start: python3 stubs/license_server.py PORT (127.0.0.1)."""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path not in ("/adshield/api/init_activation.php", "/adshield/api/check_license.php"):
            self.reply(404, b"Not Found", "text/plain")
            return
        length = int(self.headers.get("Content-Length") or 0)
        form = parse_qs(self.rfile.read(length).decode("utf-8"))
        if not form.get("phone") or not form.get("device_hash"):
            body = {"ok": False, "err": "Telefon numarası ve cihaz bilgisi gerekli."}
        elif self.path.endswith("init_activation.php"):
            body = {"ok": True, "active": False, "message": "Aktivasyon isteği alındı."}
        else:
            body = {"ok": True, "active": False, "err": "Bu cihaz için aktif lisans bulunamadı."}
        self.reply(200, json.dumps(body, ensure_ascii=False).encode("utf-8"), "application/json")

    def reply(self, status, data, content_type):
        self.send_response(status)
        self.send_header("Content-Type", content_type + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print(f"Lisans sunucusu (stand-in) 127.0.0.1:{server.server_port} adresinde dinliyor.", flush=True)
    server.serve_forever()
