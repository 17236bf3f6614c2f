#!/bin/bash
# Starts the DSP bootloader stand-in (stubs/DspBootloader) on the virtual CAN bus and, as Modbus
# slave, on a serial line that socat makes as a pseudo-terminal pair: the downloader's end is
# linked as /dev/ttyS8 (OZ_SERIAL_LINK names another), the stand-in runs on the other end.
# Its options are passed on: --chip --version --bitrate --slave --port --dump (see Program.cs).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
link="${OZ_SERIAL_LINK:-/dev/ttyS8}"
dsp_end="$(mktemp -u /tmp/dsp-serial.XXXXXX)"
dotnet build "$here/DspBootloader" -nologo -v q
socat pty,raw,echo=0,link="$link" pty,raw,echo=0,link="$dsp_end" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null' EXIT
while [ ! -e "$link" ] || [ ! -e "$dsp_end" ]; do sleep 0.1; done
"$here/with-pty.sh" mono "$here/DspBootloader/bin/Debug/net48/DspBootloader.exe" --serial "$dsp_end" "$@"
