#!/usr/bin/env bash
# Builds and tests the library. First installs and starts what the database test needs, where it is missing:
# unixODBC, the PostgreSQL ODBC driver and a PostgreSQL server with a role and a database for the tests.
set -e
cd "$(dirname "$0")/.."
missing=""
for package in unixodbc odbc-postgresql; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || missing="$missing postgresql"
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
read -r version cluster port status rest < <(pg_lsclusters -h | head -n 1)
if [ "$status" != online ]; then
    # A server that was stopped without shutting down leaves its socket lock, and another process may now hold its PID.
    rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"
    pg_ctlcluster "$version" "$cluster" start
fi
psql_postgres() { runuser -u postgres -- psql -p "$port" -tAc "$1"; }
[ "$(psql_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'daldatra'")" = 1 ] ||
    psql_postgres "CREATE ROLE daldatra LOGIN PASSWORD 'daldatra'"
[ "$(psql_postgres "SELECT 1 FROM pg_database WHERE datname = 'daldatra_test'")" = 1 ] ||
    psql_postgres "CREATE DATABASE daldatra_test OWNER daldatra"
dotnet build example
dotnet test tests/DaldaTra.Tests
