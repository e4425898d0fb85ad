#!/usr/bin/env bash
# Starts what the tests and the example need on this machine: Debian's PostgreSQL 15, with the
# project's role and database (belsabex), which stands in for the Access file, then the SQL Server
# stand-in (stubs/SqlServer) on the loopback port 14330, in the background.
set -e
# pg_isready, not the pid file: a postmaster killed with the last session may still hold its pid.
for i in $(seq 50); do pg_isready -q && break; pg_ctlcluster 15 main start || sleep 0.2; done
psql="runuser -u postgres -- psql -qtA"
[ "$($psql -c "select 1 from pg_roles where rolname = 'belsabex'")" = 1 ] || $psql -c "create role belsabex login password 'belsabex'"
[ "$($psql -c "select 1 from pg_database where datname = 'belsabex'")" = 1 ] || $psql -c "create database belsabex owner belsabex"

listening() { (echo > /dev/tcp/localhost/14330) 2>/dev/null; }
if ! listening; then
    dotnet build -nologo -v q "$(dirname "$0")/SqlServer" >/dev/null
    nohup mono "$(dirname "$0")/SqlServer/bin/Debug/net48/SqlServer.exe" 14330 >/dev/null 2>&1 &
    for i in $(seq 100); do listening && break; sleep 0.2; done
    listening
fi
