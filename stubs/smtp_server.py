#!/usr/bin/python3
"""Stand-in SMTP server (aiosmtpd) for tests and tries on this machine.

usage: /usr/bin/python3 smtp_server.py PORT USER PASSWORD FOLDER

Listens on 127.0.0.1:PORT, offers AUTH PLAIN and LOGIN over plain text, accepts mail only after a
login with USER and PASSWORD, and saves each message as a .eml file in FOLDER, its envelope
recipients in a first X-Envelope-To header line.
"""
import pathlib
import sys
import time
import uuid

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

port, user, password, folder = int(sys.argv[1]), sys.argv[2], sys.argv[3], pathlib.Path(sys.argv[4])


def authenticator(server, session, envelope, mechanism, auth_data):
    ok = (isinstance(auth_data, LoginPassword)
          and auth_data.login.decode() == user and auth_data.password.decode() == password)
    return AuthResult(success=ok, handled=False)


class Handler:
    async def handle_DATA(self, server, session, envelope):
        folder.mkdir(parents=True, exist_ok=True)
        header = ("X-Envelope-To: " + ", ".join(envelope.rcpt_tos) + "\r\n").encode()
        (folder / f"{uuid.uuid4()}.eml").write_bytes(header + envelope.original_content)
        return "250 OK"


controller = Controller(Handler(), hostname="127.0.0.1", port=port, authenticator=authenticator,
                        auth_required=True, auth_require_tls=False)
controller.start()
try:
    while True:
        time.sleep(3600)
except KeyboardInterrupt:
    pass
finally:
    controller.stop()
