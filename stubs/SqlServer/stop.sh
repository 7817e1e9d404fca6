#!/bin/bash
# Замена SQL Server (stubs/SqlServer): останавливает TDS-заглушку и PostgreSQL, запущенные start.sh DATADIR.
[ -n "$1" ] || { echo "использование: $0 DATADIR" >&2; exit 2; }
DATADIR=$(realpath -m "$1")
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
PID=$(cat "$DATADIR/sqlserver.pid" 2>/dev/null || true)
if [ -n "$PID" ] && kill -0 "$PID" 2>/dev/null; then
    kill "$PID"
    for i in $(seq 1 20); do kill -0 "$PID" 2>/dev/null || break; sleep 0.25; done
fi
rm -f "$DATADIR/sqlserver.pid"
if [ -f "$DATADIR/pg/PG_VERSION" ]; then
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$PGBIN/pg_ctl" -D "$DATADIR/pg" -m fast -w stop >/dev/null 2>&1 || true
    else "$PGBIN/pg_ctl" -D "$DATADIR/pg" -m fast -w stop >/dev/null 2>&1 || true; fi
fi
rm -f "$DATADIR/postgres.pid"
