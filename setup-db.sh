#!/bin/sh
# Sets up the PostgreSQL database behind the SQL Server stand-in: starts the local cluster if needed, creates the
# login role flux (password flux) and the database (default flux) owned by it, and loads the core and example schemas.
# Usage: ./setup-db.sh [--reset] [database]   (--reset drops and recreates the database first). Run as root or postgres.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
reset=0
db=flux
for a in "$@"; do
  case "$a" in
    --reset) reset=1 ;;
    -*) echo "usage: $0 [--reset] [database]" >&2; exit 2 ;;
    *) db=$a ;;
  esac
done

if [ "$(id -un)" = postgres ]; then aspg() { "$@"; }; else aspg() { runuser -u postgres -- "$@"; }; fi

ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
[ -n "$ver" ] || { echo "PostgreSQL is not installed (apt-get install postgresql)" >&2; exit 1; }
cluster=$(pg_lsclusters -h | awk -v v="$ver" '$1 == v { print $2; exit }')
if [ -z "$cluster" ]; then pg_createcluster "$ver" main >/dev/null; cluster=main; fi
if ! pg_lsclusters -h | awk -v v="$ver" -v c="$cluster" '$1 == v && $2 == c && $4 == "online" { ok = 1 } END { exit !ok }'; then
  pg_ctlcluster "$ver" "$cluster" start
fi
port=$(pg_lsclusters -h | awk -v v="$ver" -v c="$cluster" '$1 == v && $2 == c { print $3 }')

psql_pg() { aspg psql -X -q -p "$port" -v ON_ERROR_STOP=1 "$@"; }
psql_pg -d postgres -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'flux') THEN CREATE ROLE flux LOGIN PASSWORD 'flux'; END IF; END \$\$;"
if [ "$reset" = 1 ]; then psql_pg -d postgres -c "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE);"; fi
if [ -z "$(psql_pg -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
  psql_pg -d postgres -c "CREATE DATABASE \"$db\" OWNER flux;"
fi
cat "$here/001_SelsaniaFluxCore/sql/SelsaniaFluxCore.sql" "$here/002_ExampleWorkflow/sql/ExampleWorkflow.sql" |
  psql_pg -d "$db" -c "SET client_min_messages = warning; SET ROLE flux;" -f -
echo "database $db ready on port $port (role flux / password flux)"
