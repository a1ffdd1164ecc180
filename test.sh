#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, and runs the tests under Mono. Needs an X display
# (DISPLAY) and the Debian packages named in README.md; the tests start socat and the device stand-in
# themselves, with the pty library below preloaded so that Mono's SerialPort opens a pty.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out
gcc -shared -fPIC -o out/ptyfix.so stubs/Device/ptyfix.c -ldl
MONO_IOMAP=all LD_PRELOAD=$PWD/out/ptyfix.so dotnet test tests/Client.Tests
