#!/usr/bin/env bash
# Sets up a machine for the service, then runs all tests (`bash backend.sh test`) or starts the
# service in the foreground (`bash backend.sh start`).
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi

cluster=$(pg_lsclusters -h | head -n 1)
if [ -z "$cluster" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -n 1)" main >/dev/null
    cluster=$(pg_lsclusters -h | head -n 1)
fi
read -r pg_version pg_name _ <<<"$cluster"
pg_ctlcluster "$pg_version" "$pg_name" status >/dev/null || pg_ctlcluster "$pg_version" "$pg_name" start
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SELECT 'CREATE ROLE backend LOGIN CREATEDB PASSWORD ''backend''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'backend')\gexec
SELECT 'CREATE DATABASE backend OWNER backend' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'backend')\gexec
SQL
PGOPTIONS=--client-min-messages=warning PGPASSWORD=backend psql -q -h 127.0.0.1 -U backend -d backend -v ON_ERROR_STOP=1 -f src/Schema.sql -f stubs/SqlServer/schema.sql

# The SQL Server stand-in, which the Enterprise Dine-In report reads through.
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo
if ! (echo >/dev/tcp/127.0.0.1/14330) 2>/dev/null; then
    mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe &
    stand_in=$!
    [ "${1:-}" = start ] || trap 'kill $stand_in' EXIT
    for _ in $(seq 50); do (echo >/dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
fi

case "${1:-}" in
    test)
        dotnet test tests/Backend.Tests.csproj
        ;;
    start)
        dotnet build stubs/Host/Host.csproj -v q -nologo
        exec mono stubs/Host/bin/Debug/net48/Host.exe
        ;;
    *)
        echo "usage: bash backend.sh test|start" >&2
        exit 2
        ;;
esac
