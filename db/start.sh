#!/usr/bin/env bash
# Starts Debian's MariaDB on 127.0.0.1 in Oracle mode on a fresh data directory, creates the
# database "qx" with its user and loads db/schema.sql. Settings: QX_DB_DIR (data directory),
# QX_DB_PORT (port, 3306 by default).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=${QX_DB_DIR:-/tmp/qx-mariadb}
port=${QX_DB_PORT:-3306}
if [ -f "$dir/mariadbd.pid" ] && kill "$(cat "$dir/mariadbd.pid")" 2>/dev/null; then sleep 2; fi
rm -rf "$dir" && mkdir -p "$dir"
mariadb-install-db --no-defaults --user=root --datadir="$dir/data" --lower-case-table-names=1 >"$dir/install.log" 2>&1
mariadbd --no-defaults --user=root --datadir="$dir/data" --socket="$dir/mariadbd.sock" --pid-file="$dir/mariadbd.pid" \
  --bind-address=127.0.0.1 --port="$port" --sql-mode=ORACLE --lower-case-table-names=1 \
  --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >"$dir/mariadbd.log" 2>&1 &
for i in $(seq 1 60); do
  mariadb --no-defaults -S "$dir/mariadbd.sock" -u root -e "SELECT 1" >/dev/null 2>&1 && break
  sleep 1
done
mariadb --no-defaults -S "$dir/mariadbd.sock" -u root <<SQL
CREATE DATABASE qx CHARACTER SET utf8mb4;
CREATE USER 'qx'@'127.0.0.1' IDENTIFIED BY 'qx';
CREATE USER 'qx'@'localhost' IDENTIFIED BY 'qx';
GRANT ALL ON qx.* TO 'qx'@'127.0.0.1';
GRANT ALL ON qx.* TO 'qx'@'localhost';
SQL
mariadb --no-defaults -S "$dir/mariadbd.sock" -u root --default-character-set=utf8mb4 qx <"$here/schema.sql"
echo "MariaDB is up on 127.0.0.1:$port, database qx"
