#!/bin/bash
# Замена SQL Server (stubs/SqlServer): запускает PostgreSQL и TDS-заглушку SQL Server.
#   stubs/SqlServer/start.sh DATADIR
# DATADIR/pg — кластер PostgreSQL (создаётся, если его нет; сокет там же, TCP только 127.0.0.1, вход по паролю scram).
# Порты: SB_PG_PORT (54330) — PostgreSQL, SB_SQL_PORT (14330) — TDS. База smartbudget, пользователи budget/budget
# (владелец данных) и operator/operator. База пересоздаётся из db/schema.sql, db/seed.sql и остальных db/*.sql при каждом запуске,
# если не задано SB_DB_KEEP=1. Пид-файлы: DATADIR/postgres.pid, DATADIR/sqlserver.pid; журналы: DATADIR/*.log.
# Повторный запуск при работающих процессах ничего не ломает. Остановка: stop.sh DATADIR.
set -e
[ -n "$1" ] || { echo "использование: $0 DATADIR" >&2; exit 2; }
HERE=$(cd "$(dirname "$0")" && pwd)
DATADIR=$(realpath -m "$1")
PGDATA="$DATADIR/pg"
PG_PORT=${SB_PG_PORT:-54330}
SQL_PORT=${SB_SQL_PORT:-14330}
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)

# PostgreSQL не запускается от root: работаем от postgres
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
mkdir -p "$DATADIR"
[ "$(id -u)" = 0 ] && chown postgres: "$DATADIR"

if [ ! -f "$PGDATA/PG_VERSION" ]; then
    as_pg mkdir -p "$PGDATA"
    as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres -E UTF8 --locale=C.UTF-8 \
        --auth-local=trust --auth-host=scram-sha-256 >"$DATADIR/initdb.log"
    cat >>"$PGDATA/postgresql.conf" <<CONF
listen_addresses = '127.0.0.1'
unix_socket_directories = '$PGDATA'
password_encryption = 'scram-sha-256'
max_connections = 200
CONF
fi

if ! as_pg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
    as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -l "$DATADIR/postgres.log" -o "-p $PG_PORT" -w start >/dev/null
fi
head -1 "$PGDATA/postmaster.pid" >"$DATADIR/postgres.pid"

psql_su() { PGOPTIONS="-c client_min_messages=warning" as_pg psql -X -q -h "$PGDATA" -p "$PG_PORT" -U postgres -v ON_ERROR_STOP=1 "$@"; }
psql_su -d postgres <<'SQL'
do $$ begin
    if not exists (select from pg_roles where rolname = 'budget') then create role budget login password 'budget'; end if;
    if not exists (select from pg_roles where rolname = 'operator') then create role operator login password 'operator'; end if;
end $$;
SQL

HAVE_DB=$(psql_su -d postgres -tAc "select 1 from pg_database where datname = 'smartbudget'")
if [ "$HAVE_DB" != 1 ] || [ "${SB_DB_KEEP:-0}" != 1 ]; then
    psql_su -d postgres -c "drop database if exists smartbudget with (force)"
    psql_su -d postgres -c "create database smartbudget owner budget"
    psql_su -d postgres -c "alter database smartbudget set search_path = dbo, public"
    # сначала схема и общие данные, затем объекты задач (db/*.sql) по порядку имен
    for f in "$HERE/db/schema.sql" "$HERE/db/seed.sql" $(ls "$HERE"/db/*.sql | grep -v '/schema.sql$\|/seed.sql$' | sort); do
        PGPASSWORD=budget psql -X -q -h 127.0.0.1 -p "$PG_PORT" -U budget -d smartbudget -v ON_ERROR_STOP=1 -f "$f" >/dev/null
    done
fi

# TDS-заглушка: сборка при первом запуске или после правки исходников
DLL="$HERE/bin/Release/net10.0/SqlServer.dll"
if [ ! -f "$DLL" ] || [ -n "$(find "$HERE" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$DLL")" ]; then
    (cd "$HERE" && dotnet build -c Release -nologo -v q >"$DATADIR/build.log" 2>&1) || { cat "$DATADIR/build.log" >&2; exit 1; }
fi
PID=$(cat "$DATADIR/sqlserver.pid" 2>/dev/null || true)
if [ -z "$PID" ] || ! kill -0 "$PID" 2>/dev/null; then
    SB_PG_PORT=$PG_PORT nohup dotnet "$DLL" "$SQL_PORT" "$PG_PORT" >>"$DATADIR/sqlserver.log" 2>&1 &
    echo $! >"$DATADIR/sqlserver.pid"
fi
for i in $(seq 1 60); do
    if (exec 3<>/dev/tcp/127.0.0.1/"$SQL_PORT") 2>/dev/null; then
        echo "SQL Server (заглушка): 127.0.0.1,$SQL_PORT; PostgreSQL: 127.0.0.1:$PG_PORT; база smartbudget"
        exit 0
    fi
    sleep 0.5
done
echo "заглушка SQL Server не отвечает на порту $SQL_PORT, см. $DATADIR/sqlserver.log" >&2
exit 1
