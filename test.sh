#!/bin/sh
# Builds VallaRio, its stand-ins and its tests, then runs every test inside a private network
# namespace (so all device traffic stays on loopback) under a virtual X display.
set -e
cd "$(dirname "$0")"
dotnet build tests/VallaRio.Tests -nologo -v q
. stubs/hosts.sh
# The compiler's working folder (ApplicationData) of this run only.
export XDG_CONFIG_HOME="$(mktemp -d)"
unshare -n sh -c 'ip link set lo up && xvfb-run -a dotnet test tests/VallaRio.Tests --no-build'
