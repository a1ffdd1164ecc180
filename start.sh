#!/usr/bin/env bash
# Starts the firmware update tool against the device stand-in, on a virtual serial line:
#   bash start.sh [MODEL] [INSTALLED.JMBin]
# MODEL (default JM420T) is what the stand-in reports; INSTALLED.JMBin, if given, is the firmware it
# reports as installed. The program sees the line as /dev/ttyUSB0. Everything it makes goes to out/:
# the stand-in's output (device.log), the image it receives (device-image.bin) and the program's log
# (out/C:/DebugLog/BootLoader/ChildThread.log). Closing the program stops the line and the stand-in.
set -euo pipefail
cd "$(dirname "$0")"
model=${1:-JM420T}
installed=${2:+$(realpath "$2")}
dotnet build src/Client.csproj -nologo -v q
dotnet build stubs/Device/Device.csproj -nologo -v q
mkdir -p out
gcc -shared -fPIC -o out/ptyfix.so stubs/Device/ptyfix.c -ldl
export MONO_IOMAP=all LD_PRELOAD=$PWD/out/ptyfix.so
trap 'kill $(jobs -p) 2>/dev/null' EXIT
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link=out/device-tty &
while [ ! -e out/device-tty ] || [ ! -e /dev/ttyUSB0 ]; do sleep 0.1; done
mono stubs/Device/bin/Debug/net48/Device.exe out/device-tty "$model" V1.0 1024 out/device-image.bin $installed > out/device.log 2>&1 &
cd out && mono ../src/bin/Debug/net48/Client.exe
