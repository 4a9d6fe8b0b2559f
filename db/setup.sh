#!/usr/bin/env bash
# Installs PostgreSQL, creates the database kafaala and its login, loads db/schema.sql once, and starts
# the SQL Server stand-in (stubs/sqlserver/tds_server.py) on 127.0.0.1:1433, its log in /tmp/kafaala-tds.log.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v pg_lsclusters >/dev/null || ! /usr/bin/python3 -c 'import psycopg2' 2>/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql python3-psycopg2 >/dev/null
fi
service postgresql start >/dev/null
su postgres -c 'psql -q' <<'SQL'
SELECT 'CREATE ROLE kafaala LOGIN PASSWORD ''kafaala''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'kafaala')\gexec
SELECT 'CREATE DATABASE kafaala OWNER kafaala' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'kafaala')\gexec
SQL
export PGHOST=127.0.0.1 PGUSER=kafaala PGPASSWORD=kafaala PGDATABASE=kafaala
if [ -z "$(psql -qAtc "SELECT to_regclass('customers')")" ]; then
    psql -q -v ON_ERROR_STOP=1 -f db/schema.sql
fi
if ! (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null; then
    nohup /usr/bin/python3 stubs/sqlserver/tds_server.py >/tmp/kafaala-tds.log 2>&1 &
    for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
fi
