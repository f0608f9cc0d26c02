#!/usr/bin/env bash
# Builds, initializes the licence store (the example's init) and serves the Central Administration pages on
# http://127.0.0.1:8080/ with fastcgi-mono-server4 behind nginx, the licensing-server stand-in at
# /1OrgChartWebService. "./start.sh stop" stops the host.
set -euo pipefail
cd "$(dirname "$0")"
root="$(pwd)"
run="${SYVITRA_RUN_DIR:-/tmp/syvitra-host}"
for pidfile in "$run/nginx.pid" "$run/fastcgi.pid"; do
    if [ -f "$pidfile" ]; then kill "$(cat "$pidfile")" 2>/dev/null || true; rm -f "$pidfile"; fi
done
[ "${1:-}" = stop ] && exit 0
mkdir -p "$run"
rm -f "$run/fastcgi.sock"
dotnet build examples/Example.csproj -nologo -v q
mono examples/bin/Debug/net48/SyviTra.Example.exe init
fastcgi-mono-server4 --applications="/:$root/web,/1OrgChartWebService:$root/stubs/LicensingServer" \
    --socket=unix --filename="$run/fastcgi.sock" > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
sed -e "s|@ROOT@|$root|g" -e "s|@RUN@|$run|g" host/nginx.conf > "$run/nginx.conf"
nginx -c "$run/nginx.conf"
start=http://127.0.0.1:8080/_admin/CCAdminPages/ccProductLicenseManager.aspx
for _ in $(seq 120); do
    curl -sf -o /dev/null "$start" && break
    sleep 1
done
curl -sf -o /dev/null "$start"
echo "Start page: $start"
