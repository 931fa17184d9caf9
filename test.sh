#!/usr/bin/env bash
# Builds the solution and runs every test: first sets up a fresh PostgreSQL database flux_test (setup-db.sh)
# and starts the application with start.sh (its SQL Server stand-in on 127.0.0.1:14330 also serves the tests'
# MainDSN in tests/data/Settings/Flux.Config; FLUX_URL tells the tests where the web host is), stops it
# afterwards, and prints "N passed, N failed" last.
set -uo pipefail
cd "$(dirname "$0")"
log=$(mktemp)
./setup-db.sh --reset flux_test || exit 1
export FLUX_URL=http://127.0.0.1:${PORT:-8080}/
setsid ./start.sh > "$log.host" 2>&1 &
host=$!
trap 'kill -TERM -- -$host 2>/dev/null; wait $host 2>/dev/null' EXIT
for i in $(seq 1 180); do curl -sf -o /dev/null "${FLUX_URL}login.aspx" && break; sleep 1; done
curl -sf -o /dev/null "${FLUX_URL}login.aspx" || { cat "$log.host"; exit 1; }
dotnet test SelsaniaFlux.slnx -nologo 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$status" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
