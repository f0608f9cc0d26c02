#!/usr/bin/env bash
# Builds everything, starts the host (start.sh) on a fresh farm, runs the example once and all the tests
# under Mono, then stops the host.
set -euo pipefail
cd "$(dirname "$0")"
export HOST_FARM_DIR="$(mktemp -d)"
export SHAREPOINT_FARM_DIR="$HOST_FARM_DIR"
trap './start.sh stop' EXIT
./start.sh
example=examples/bin/Debug/net48/SyviTra.Example.exe
mono "$example" trial OrgChart 2.0 30 && mono "$example" timer
dotnet build tests/SyviTra.Tests.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/bin/Debug/net48/SyviTra.Tests.dll -noappdomain -parallel none | tee tests/bin/results.txt
status=${PIPESTATUS[0]}
set -e
awk '/Total:/ { gsub(",", ""); print "xunit: " ($3 - $5 - $7 - $9) " passed, " ($5 + $7) " failed, " $9 " skipped" }' tests/bin/results.txt
exit "$status"
