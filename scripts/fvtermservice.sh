#!/usr/bin/env bash
# Starts/stops the emulation service stand-in (stubs/FVTermService, out/bin/FVTermService.exe) in the background.
# Usage: bash scripts/fvtermservice.sh start|stop|status
# start waits until its admin port (FV_ADMIN_PORT) and engine port (FV_ENGINE_PORT) listen; stop waits until they close.
source "$(dirname "$0")/env.sh"
[ -d "$MONO_REGISTRY_PATH" ] || bash "$ROOT/scripts/seed-registry.sh"
PIDFILE="$OUT/FVTermService.pid"
LOGFILE="$OUT/FVTermService.out"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
running() { [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; }

case "$1" in
start)
  if running; then echo "FVTermService running (pid $(cat "$PIDFILE"))"; exit 0; fi
  [ -f "$OUT/bin/FVTermService.exe" ] || { echo "out/bin/FVTermService.exe not built" >&2; exit 1; }
  if listening "$FV_ADMIN_PORT" || listening "$FV_ENGINE_PORT"; then
    echo "port $FV_ADMIN_PORT or $FV_ENGINE_PORT is in use by another process (not started from this script)" >&2; exit 1
  fi
  rm -f "$PIDFILE"
  # setsid: the service outlives the shell (and job) that started it.
  setsid sh -c 'echo $$ > "$1"; cd "$2" && exec mono --debug FVTermService.exe' fvtermservice "$PIDFILE" "$OUT/bin" >"$LOGFILE" 2>&1 < /dev/null &
  for i in $(seq 1 50); do [ -s "$PIDFILE" ] && break; sleep 0.1; done
  for i in $(seq 1 150); do
    running || { echo "FVTermService exited:" >&2; cat "$LOGFILE" >&2; rm -f "$PIDFILE"; exit 1; }
    if listening "$FV_ADMIN_PORT" && listening "$FV_ENGINE_PORT"; then
      echo "FVTermService started (pid $(cat "$PIDFILE"), admin port $FV_ADMIN_PORT, engine port $FV_ENGINE_PORT)"; exit 0
    fi
    sleep 0.2
  done
  echo "FVTermService did not open its ports in 30 s" >&2; exit 1;;
stop)
  if ! running; then rm -f "$PIDFILE"; echo "FVTermService not running"; exit 0; fi
  pid=$(cat "$PIDFILE")
  kill "$pid"
  for i in $(seq 1 100); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  kill -0 "$pid" 2>/dev/null && kill -9 "$pid"
  for i in $(seq 1 50); do
    if ! listening "$FV_ADMIN_PORT" && ! listening "$FV_ENGINE_PORT"; then break; fi
    sleep 0.1
  done
  rm -f "$PIDFILE"; echo "FVTermService stopped";;
status)
  if running; then echo "FVTermService running (pid $(cat "$PIDFILE"))"; else echo "FVTermService stopped"; exit 3; fi;;
*)
  echo "usage: $0 start|stop|status" >&2; exit 2;;
esac
