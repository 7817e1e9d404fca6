#!/usr/bin/env bash
# Серверная часть СмартБюджета на этой машине: SQL Server (замена поверх PostgreSQL),
# веб-сервис KSSmartService на fastcgi-mono-server4 за nginx, всё на 127.0.0.1.
#   scripts/server.sh start|stop
# Порты: SB_HTTP_PORT (8080, nginx), SB_FCGI_PORT (9000), SB_SQL_PORT (14330, TDS), SB_PG_PORT (54330).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=${SB_RUN_DIR:-$root/.run}
site=$root/KSSmartService
http=${SB_HTTP_PORT:-8080}
fcgi=${SB_FCGI_PORT:-9000}
export SB_SQL_PORT=${SB_SQL_PORT:-14330} SB_PG_PORT=${SB_PG_PORT:-54330}

stop_pid() { if [ -f "$1" ]; then kill "$(cat "$1")" 2>/dev/null || true; rm -f "$1"; fi; }

case "${1:-start}" in
start)
  mkdir -p "$run" "$site/uploads" "$site/logs"
  if [ -x "$root/stubs/SqlServer/start.sh" ]; then "$root/stubs/SqlServer/start.sh" "$run/sql"; fi
  dotnet build -nologo -v q "$site/KSSmartService.csproj" >"$run/build-server.log" 2>&1 || { cat "$run/build-server.log"; exit 1; }
  stop_pid "$run/fcgi.pid"
  MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi \
    /logfile="$run/fcgi.log" /loglevels=Standard >"$run/fcgi.out" 2>&1 &
  echo $! >"$run/fcgi.pid"
  cat >"$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $run/nginx-access.log;
  client_max_body_size 100m;
  client_body_temp_path $run/nginx-body;
  fastcgi_temp_path $run/nginx-fcgi;
  proxy_temp_path $run/nginx-proxy;
  uwsgi_temp_path $run/nginx-uwsgi;
  scgi_temp_path $run/nginx-scgi;
  fastcgi_read_timeout 3600;
  server {
    listen 127.0.0.1:$http;
    root $site;
    location /uploads/ { }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
  [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
  nginx -c "$run/nginx.conf"
  for i in $(seq 60); do
    curl -sf "http://127.0.0.1:$http/KSSmartService.asmx?wsdl" -o /dev/null && { echo "KSSmartService: http://127.0.0.1:$http/KSSmartService.asmx"; exit 0; }
    sleep 1
  done
  echo "веб-сервис не ответил"; cat "$run/fcgi.out" "$run/nginx-error.log" 2>/dev/null; exit 1 ;;
stop)
  [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
  stop_pid "$run/fcgi.pid"
  if [ -x "$root/stubs/SqlServer/stop.sh" ]; then "$root/stubs/SqlServer/stop.sh" "$run/sql"; fi ;;
esac
