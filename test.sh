#!/usr/bin/env bash
# Builds the solution and runs every test: first sets up a fresh PostgreSQL database flux_test (setup-db.sh)
# and starts the SQL Server stand-in on 127.0.0.1:14330 (the MainDSN of tests/data/Settings/Flux.Config),
# stops it afterwards, and prints "N passed, N failed" last.
set -uo pipefail
cd "$(dirname "$0")"
log=$(mktemp)
./setup-db.sh --reset flux_test || exit 1
dotnet build stubs/SqlServer -c Release -nologo -v q || exit 1
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn.dll 14330 &
standin=$!
trap 'kill $standin 2>/dev/null' EXIT
dotnet test SelsaniaFlux.slnx -nologo 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$status" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
