#!/usr/bin/env bash
# Builds the solution and runs every test; prints "N passed, N failed" last.
set -uo pipefail
cd "$(dirname "$0")"
log=$(mktemp)
dotnet test SelsaniaFlux.slnx -nologo 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$status" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
