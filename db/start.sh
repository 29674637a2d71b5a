#!/usr/bin/env bash
# Starts a private MariaDB under build/mariadb (port $DB_PORT, default 13306), creates the database
# "cfdi" with db/schema.sql and db/sample.sql, and writes build/odbc.ini with the DSN "cfdi".
# Use it with: export ODBCINI=$PWD/build/odbc.ini
set -euo pipefail
cd "$(dirname "$0")/.."
B=$PWD/build; DB=$B/mariadb; PORT=${DB_PORT:-13306}
mkdir -p "$B"
if [ -f "$DB/mysqld.pid" ]; then kill "$(cat "$DB/mysqld.pid")" 2>/dev/null || true; sleep 1; fi
rm -rf "$DB"; mkdir -p "$DB"
mariadb-install-db --no-defaults --user=root --datadir="$DB/data" --auth-root-authentication-method=normal \
  --skip-test-db --lower-case-table-names=1 >"$DB/install.log" 2>&1
nohup mariadbd --no-defaults --user=root --datadir="$DB/data" --socket="$DB/mysqld.sock" --pid-file="$DB/mysqld.pid" \
  --port="$PORT" --bind-address=127.0.0.1 --skip-name-resolve --lower-case-table-names=1 --sql-mode=NO_ENGINE_SUBSTITUTION \
  --character-set-server=utf8mb4 --collation-server=utf8mb4_unicode_ci --log-error="$DB/mysqld.err" >/dev/null 2>&1 &
for i in $(seq 1 150); do mariadb-admin --no-defaults --socket="$DB/mysqld.sock" -uroot ping >/dev/null 2>&1 && break; sleep 0.2; done
SQL="mariadb --no-defaults --socket=$DB/mysqld.sock -uroot"
$SQL -e "CREATE DATABASE cfdi CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
  CREATE USER 'cfdi'@'127.0.0.1' IDENTIFIED BY 'cfdi'; GRANT ALL PRIVILEGES ON cfdi.* TO 'cfdi'@'127.0.0.1';"
$SQL cfdi < db/schema.sql
$SQL cfdi < db/sample.sql
cat >"$B/odbc.ini" <<INI
[cfdi]
Driver   = MariaDB Unicode
Server   = 127.0.0.1
Port     = $PORT
Database = cfdi
User     = cfdi
Password = cfdi
CharSet  = utf8mb4
INI
echo "MariaDB listening on 127.0.0.1:$PORT (pid $(cat "$DB/mysqld.pid")); DSN cfdi in $B/odbc.ini"
