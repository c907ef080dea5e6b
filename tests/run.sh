#!/bin/bash
# Builds everything and runs all the tests under Mono and Xvfb, with the list host stand-in
# reached as the HTTP proxy; the display has two monitors.
set -e -o pipefail
cd "$(dirname "$0")/.."
dotnet build VelriTra.sln
python3 stubs/ListHost/listhost.py 8181 &
trap "kill $!" EXIT
sleep 1
export http_proxy=http://127.0.0.1:8181
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
xvfb-run -a -s "+xinerama -screen 0 1024x768x24 -screen 1 800x600x24" mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/VelriTra.Tests/bin/Debug/net48/VelriTra.Tests.dll | tee /tmp/velritra-tests.log
sed -n 's/.*Total: \([0-9]*\), Errors: [0-9]*, Failed: \([0-9]*\), Skipped: \([0-9]*\).*/echo $((\1-\2-\3)) passed, \2 failed, \3 skipped/p' /tmp/velritra-tests.log | sh
