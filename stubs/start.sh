#!/usr/bin/env bash
# Starts what the tests and the example need on this machine: Debian's PostgreSQL 15, with the
# project's role and database (belsabex), which stands in for the Access file.
set -e
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
psql="runuser -u postgres -- psql -qtA"
[ "$($psql -c "select 1 from pg_roles where rolname = 'belsabex'")" = 1 ] || $psql -c "create role belsabex login password 'belsabex'"
[ "$($psql -c "select 1 from pg_database where datname = 'belsabex'")" = 1 ] || $psql -c "create database belsabex owner belsabex"
