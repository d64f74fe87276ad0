# Sourced by the start and test scripts: points VallaRio at the stand-ins for the hosts that are
# not here (see README.md), and builds the one that is C code.
stubs=$(cd "${here:-$(dirname "$0")}/stubs" && pwd)
mkdir -p "$stubs/bin"
if [ ! -f "$stubs/bin/libuser32.so" ] || [ "$stubs/windows-shell.c" -nt "$stubs/bin/libuser32.so" ]; then
    cc -shared -fPIC -o "$stubs/bin/libuser32.so" "$stubs/windows-shell.c" -ldl
fi
export MONO_IOMAP=all
export ComSpec="$stubs/cmd"
export LADDER_EDITOR="$stubs/ladder-editor"
export PATH="$stubs:$PATH"
export LD_LIBRARY_PATH="$stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export LD_PRELOAD="$stubs/bin/libuser32.so"
