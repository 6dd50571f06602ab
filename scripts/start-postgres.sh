#!/usr/bin/env bash
# Starts PostgreSQL 15 (cluster 15/main) and sets the password that appsettings.json's connection string uses.
# Safe to run again while the server is up.
set -euo pipefail
if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql
fi
pg_lsclusters -h | grep -q '^15 \+main' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
until pg_isready -q -h localhost; do sleep 1; done
runuser -u postgres -- psql -qc "ALTER USER postgres PASSWORD 'postgres'"
