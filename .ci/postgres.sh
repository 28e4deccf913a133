# Source after apt-get install postgresql unixodbc odbc-postgresql: starts a throw-away PostgreSQL cluster as
# the stand-in of the local SQL Anywhere database hydb (role dba / password sql on 127.0.0.1:$HYDB_PORT),
# loads stubs/iAnywhere.Data.SQLAnywhere/compat.sql and TouchCashier/datebase/schema.sql, and exports
# SA_ODBC_CONNECTION, the ODBC target of the iAnywhere.Data.SQLAnywhere stand-in.
HYDB_PORT="${HYDB_PORT:-55432}"
HYDB_DIR="$(mktemp -d /tmp/hydb.XXXXXX)"
hydb_root="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
hydb_bin="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)"
hydb_as() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
hydb_psql() { PGPASSWORD=sql psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$HYDB_PORT" -U dba "$@"; }
echo sql > "$HYDB_DIR/pw"
if [ "$(id -u)" = 0 ]; then chown -R postgres "$HYDB_DIR"; fi
hydb_as "$hydb_bin/initdb" -D "$HYDB_DIR/data" -U dba --pwfile="$HYDB_DIR/pw" -A scram-sha-256 -E UTF8 --locale=C >/dev/null
hydb_as "$hydb_bin/pg_ctl" -D "$HYDB_DIR/data" -l "$HYDB_DIR/log" -w -s \
  -o "-c listen_addresses=127.0.0.1 -p $HYDB_PORT -k $HYDB_DIR" start
hydb_psql -d postgres -c "CREATE DATABASE hydb"
hydb_psql -d hydb -f "$hydb_root/stubs/iAnywhere.Data.SQLAnywhere/compat.sql"
hydb_psql -d hydb -f "$hydb_root/TouchCashier/datebase/schema.sql"
export SA_ODBC_CONNECTION="Driver={PostgreSQL Unicode};Servername=127.0.0.1;Port=$HYDB_PORT;Database=hydb;Uid=dba;Pwd=sql;"
