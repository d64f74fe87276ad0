#!/bin/sh
# Builds VallaRio, its stand-ins and its tests, then runs every test inside a private network
# namespace (so all device traffic stays on loopback) under a virtual X display.
set -e
cd "$(dirname "$0")"
dotnet build tests/VallaRio.Tests
. stubs/hosts.sh
unshare -n sh -c 'ip link set lo up && xvfb-run -a dotnet test tests/VallaRio.Tests --no-build'
