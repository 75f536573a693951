#!/usr/bin/env bash
# Builds everything and runs all the tests under Mono, with the stand-in SMTP and SendGrid servers
# on free loopback ports (stopped afterwards) and the signing tool's launcher beside the tests.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/ZENVIRENAutoSign.slnx" -nologo -v q
work=$(mktemp -d)
free_port() { /usr/bin/python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
export SMTP_PORT=$(free_port) SENDGRID_PORT=$(free_port) SMTP_FOLDER=$work/smtp SENDGRID_FOLDER=$work/sendgrid
/usr/bin/python3 "$root/stubs/smtp_server.py" "$SMTP_PORT" tester@example.com secret "$SMTP_FOLDER" & smtp=$!
/usr/bin/python3 "$root/stubs/sendgrid_server.py" "$SENDGRID_PORT" test-key "$SENDGRID_FOLDER" & sendgrid=$!
trap 'kill $smtp $sendgrid; rm -rf "$work"' EXIT
for port in "$SMTP_PORT" "$SENDGRID_PORT"; do
  for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done
bash "$root/stubs/ZENVIRENPrinterAction/launcher.sh" "$root/tests/bin/Debug/net48"
MONO_IOMAP=all MONO_ENV_OPTIONS=--debug MONO_PATH="$root/stubs/ZENVIRENPrinterAction/bin/Debug/net48" PATH="$root/stubs/bin:$PATH" \
  dotnet test "$root/tests/ZENVIRENAutoSign.Tests.csproj" --no-build "$@"
