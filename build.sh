#!/usr/bin/env bash
# Installs what PyxiSim needs (Mono with Windows Forms, Xvfb, PostgreSQL with ODBC), builds the
# simulator, the stand-ins under stubs/ and the tests, sets up the stand-in application databases
# and runs the tests under a virtual display.
set -euo pipefail
cd "$(dirname "$0")"

packages="mono-complete xvfb xauth libgdiplus fonts-liberation postgresql unixodbc odbc-postgresql"
missing=""
for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

if ! cmp -s fontconfig/60-pyxisim-fonts.conf /etc/fonts/conf.d/60-pyxisim-fonts.conf; then
    cp fontconfig/60-pyxisim-fonts.conf /etc/fonts/conf.d/
    fc-cache -f
fi

dotnet build src/PyxiSim.csproj
dotnet build stubs/Station/Station.csproj
dotnet build tests/PyxiSim.Tests/PyxiSim.Tests.csproj

stubs/Database/setup.sh
export ODBCINI="$PWD/stubs/Database/odbc.ini"

runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The tests write options and device sets into a home folder of their own.
test_home=$(mktemp -d)
HOME="$test_home" xvfb-run -a mono "$runner" tests/PyxiSim.Tests/bin/Debug/net48/PyxiSim.Tests.dll -noappdomain "$@"
