#!/usr/bin/python3
"""Stand-in for the SendGrid v3 mail/send API, for tests and tries on this machine.

usage: python3 sendgrid_server.py PORT KEY FOLDER

Listens on 127.0.0.1:PORT and answers each POST: 401 unless "Authorization: Bearer KEY", 400 when
personalizations[0].to, from.email or content is missing, else saves the request's JSON as a file
in FOLDER and answers 202.
"""
import json
import pathlib
import sys
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

port, key, folder = int(sys.argv[1]), sys.argv[2], pathlib.Path(sys.argv[3])


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.headers.get("Authorization") != "Bearer " + key:
            return self.reply(401)
        try:
            data = json.loads(body)
            valid = bool(data["personalizations"][0]["to"] and data["from"]["email"] and data["content"])
        except (ValueError, KeyError, IndexError, TypeError):
            valid = False
        if not valid:
            return self.reply(400)
        folder.mkdir(parents=True, exist_ok=True)
        (folder / f"{uuid.uuid4()}.json").write_bytes(body)
        self.reply(202)

    def reply(self, code):
        self.send_response(code)
        self.send_header("Content-Length", "0")
        self.end_headers()


ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
