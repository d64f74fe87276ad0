#!/bin/sh
# Starts VallaRio (the first argument, if any, is a project to open) with the stand-ins for the hosts
# that are not here, including two devices (IDs 5 and 9), in a private network namespace of its own
# so that every packet stays on loopback. Needs an X display (DISPLAY set, or run it under xvfb-run -a).
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/stubs/ObroVelSim/ObroVelSim.csproj" -nologo -v q >/dev/null
dotnet build "$here/src/VallaRio.csproj" -nologo -v q >/dev/null
. "$here/stubs/hosts.sh"
exec unshare -n sh -c '
    ip link set lo up
    here=$1; shift
    mono "$here/stubs/ObroVelSim/bin/Debug/net48/ObroVelSim.exe" 5:5733:8.11 9:8732:8.11 >"${TMPDIR:-/tmp}/vallario-devices.log" 2>&1 &
    devices=$!
    status=0
    mono "$here/src/bin/Debug/net48/VallaRio.exe" "$@" || status=$?
    kill $devices
    exit $status' sh "$here" "$@"
