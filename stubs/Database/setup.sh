#!/usr/bin/env bash
# Stand-in application databases for the ODBC syncs (the station databases cannot be had here):
# starts the local PostgreSQL server on loopback, (re)creates the databases "vistant" (Control
# Point) and "pstar" (Supply) from controlpoint.sql and supply.sql, and writes the DSNs "Vistant"
# and "pstar" into odbc.ini beside this script: start the simulator with ODBCINI pointing at it.
# Run as root; needs postgresql, unixodbc and odbc-postgresql.
set -euo pipefail
cd "$(dirname "$0")"

cluster=$(pg_lsclusters --no-header | head -1)
version=$(echo "$cluster" | awk '{print $1}')
name=$(echo "$cluster" | awk '{print $2}')
port=$(echo "$cluster" | awk '{print $3}')
pg_ctlcluster "$version" "$name" start 2>/dev/null || true

psql_postgres() { su postgres -c "psql -q -p $port -v ON_ERROR_STOP=1 $*"; }
psql_postgres "-c \"DO \\\$\\\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'pyxisim') THEN CREATE ROLE pyxisim LOGIN PASSWORD 'pyxisim'; END IF; END \\\$\\\$;\""
for db in vistant pstar; do
    psql_postgres "-c 'DROP DATABASE IF EXISTS $db'"
    psql_postgres "-c 'CREATE DATABASE $db OWNER pyxisim'"
done
export PGPASSWORD=pyxisim
psql -q -h 127.0.0.1 -p "$port" -U pyxisim -d vistant -v ON_ERROR_STOP=1 -f controlpoint.sql
psql -q -h 127.0.0.1 -p "$port" -U pyxisim -d pstar -v ON_ERROR_STOP=1 -f supply.sql

for dsn in Vistant:vistant pstar:pstar; do
    cat <<INI
[${dsn%%:*}]
Driver = PostgreSQL Unicode
Servername = 127.0.0.1
Port = $port
Database = ${dsn##*:}
Username = pyxisim
Password = pyxisim

INI
done > odbc.ini
echo "stand-in databases ready; DSNs Vistant and pstar are in $(pwd)/odbc.ini"
