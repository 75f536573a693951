#!/usr/bin/env bash
# Lays the signing tool stand-in out in the folder given (the working folder of the service or the
# tests) the way the service starts it under Mono: a file named exactly
# C:\ZENVIRENPrinter\ZENVIRENPrinterAction.exe (a copy of the stand-in), the same at
# C:/ZENVIRENPrinter/ZENVIRENPrinterAction.exe, and the sample pidprinter.ini beside it.
# The stand-in's DLLs stay in its build folder: name that folder in MONO_PATH.
set -e
here=$(cd "$(dirname "$0")" && pwd)
cd "$1"
mkdir -p C:/ZENVIRENPrinter
cp "$here/bin/Debug/net48/ZENVIRENPrinterAction.exe" 'C:\ZENVIRENPrinter\ZENVIRENPrinterAction.exe'
chmod +x 'C:\ZENVIRENPrinter\ZENVIRENPrinterAction.exe'
ln -sf "$PWD/C:\\ZENVIRENPrinter\\ZENVIRENPrinterAction.exe" C:/ZENVIRENPrinter/ZENVIRENPrinterAction.exe
[ -f C:/ZENVIRENPrinter/pidprinter.ini ] || cp "$here/pidprinter.ini" C:/ZENVIRENPrinter/
