#!/usr/bin/env bash
# Builds and starts the service here under mono-service, in the foreground, from its build folder,
# with the stand-ins it needs: the signing tool's launcher, stubs/bin on PATH for Windows' net, and
# one smart-card reader holding a card unless PCSC_READERS is already set.
# Ctrl+C or SIGTERM stops it through OnStop.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/ZENVIRENAutoSign.slnx" -nologo -v q
out=$root/ZENVIRENAutoSign_Service/bin/Debug/net48
bash "$root/stubs/ZENVIRENPrinterAction/launcher.sh" "$out"
cd "$out"
export MONO_IOMAP=all MONO_ENV_OPTIONS=--debug MONO_PATH="$root/stubs/ZENVIRENPrinterAction/bin/Debug/net48" PATH="$root/stubs/bin:$PATH"
export PCSC_READERS="${PCSC_READERS-Reader 0=3B8F8001804F0CA000000306030001000000006A}"
exec mono-service --no-daemon -l:"$out/service.lock" ZENVIRENAutoSign_Service.exe
