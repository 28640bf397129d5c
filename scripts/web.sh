#!/usr/bin/env bash
# The web app (out/web) served as IIS served it: nginx on 127.0.0.1:$WEB_PORT passes every request to
# mono-fastcgi-server4 on 127.0.0.1:$FCGI_PORT, which runs the ASP.NET app from out/web (DLLs in out/web/bin).
#   bash scripts/web.sh start|stop|status
# The emulation service stand-in is started apart: bash scripts/fvtermservice.sh start.
set -u
source "$(dirname "${BASH_SOURCE[0]}")/env.sh"
RUN="$OUT/run/web"
CONF="$RUN/nginx.conf"
FCGI_PID="$RUN/fastcgi.pid"

running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

start() {
  mkdir -p "$RUN/tmp"
  if ! running "$FCGI_PID"; then
    (cd "$OUT/web" && exec fastcgi-mono-server4 /applications=/:"$OUT/web" /socket=tcp:127.0.0.1:$FCGI_PORT \
      /loglevels=Standard /logfile="$RUN/fastcgi.log" >"$RUN/fastcgi.out" 2>&1) &
    echo $! >"$FCGI_PID"
  fi
  cat >"$CONF" <<EOF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$WEB_PORT;
    server_name localhost;
    root $OUT/web;
    location / {
      index default.aspx;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 300s;
    }
  }
}
EOF
  if ! running "$RUN/nginx.pid"; then
    nginx -c "$CONF" -p "$RUN" -e "$RUN/nginx-error.log" || return 1
  fi
  # Ready when the fastcgi server answers through nginx (any HTTP status but 502/504), within 60 s.
  for _ in $(seq 1 120); do
    code=$(curl -s -o /dev/null -m 5 -w '%{http_code}' "http://127.0.0.1:$WEB_PORT/SCTerm.asmx" || true)
    case "$code" in 000|502|504) sleep 0.5 ;; *) echo "web app on http://127.0.0.1:$WEB_PORT/"; return 0 ;; esac
    running "$FCGI_PID" || { echo "fastcgi-mono-server4 ended: see $RUN/fastcgi.out" >&2; return 1; }
  done
  echo "web app not answering: see $RUN" >&2
  return 1
}

stop() {
  if running "$RUN/nginx.pid"; then
    nginx -c "$CONF" -p "$RUN" -e "$RUN/nginx-error.log" -s quit 2>/dev/null || kill "$(cat "$RUN/nginx.pid")"
  fi
  if running "$FCGI_PID"; then
    kill "$(cat "$FCGI_PID")"
    for _ in $(seq 1 20); do running "$FCGI_PID" || break; sleep 0.25; done
    running "$FCGI_PID" && kill -9 "$(cat "$FCGI_PID")"
  fi
  rm -f "$FCGI_PID"
  return 0
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  status) running "$FCGI_PID" && running "$RUN/nginx.pid" && echo running || { echo stopped; exit 1; } ;;
  *) echo "usage: $0 start|stop|status" >&2; exit 2 ;;
esac
