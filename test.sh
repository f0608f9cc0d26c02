#!/usr/bin/env bash
# Builds everything and runs all the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build examples/Example.csproj -nologo -v q
dotnet build tests/SyviTra.Tests.csproj -nologo -v q
example=examples/bin/Debug/net48/SyviTra.Example.exe
export SHAREPOINT_FARM_DIR="$(mktemp -d)"
mono "$example" init && mono "$example" trial OrgChart 2.0 30 && mono "$example" timer
unset SHAREPOINT_FARM_DIR
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/bin/Debug/net48/SyviTra.Tests.dll -noappdomain -parallel none | tee tests/bin/results.txt
status=${PIPESTATUS[0]}
set -e
awk '/Total:/ { gsub(",", ""); print "xunit: " ($3 - $5 - $7 - $9) " passed, " ($5 + $7) " failed, " $9 " skipped" }' tests/bin/results.txt
exit "$status"
