#!/bin/bash
# Runs a command with mono-pty/monopty.c preloaded, so that Mono's SerialPort can open the
# pseudo-terminal that dsp-standin.sh makes as the serial line; builds it first with gcc.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
lib="$here/mono-pty/libmonopty.so"
if [ ! -e "$lib" ] || [ "$here/mono-pty/monopty.c" -nt "$lib" ]; then
    gcc -shared -fPIC -O2 -o "$lib" "$here/mono-pty/monopty.c" -ldl
fi
LD_PRELOAD="$lib${LD_PRELOAD:+:$LD_PRELOAD}" exec "$@"
