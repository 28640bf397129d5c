# Sourced by the start and test scripts: the environment the programs run in under Mono (see README).
# Ports are settings: change them here (all listen on 127.0.0.1 only).
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
export OUT="$ROOT/out"
export FV_ADMIN_PORT=${FV_ADMIN_PORT:-18082}      # emulation service stand-in: admin HTTP API
export FV_ENGINE_PORT=${FV_ENGINE_PORT:-18083}    # emulation service stand-in: engine channel for ValvoRa
export WEB_PORT=${WEB_PORT:-18080}                # nginx in front of the web app
export FCGI_PORT=${FCGI_PORT:-18081}              # mono-fastcgi-server4
export LICENSE_PORT=${LICENSE_PORT:-18084}        # maintenance-validation service stand-in
export MONO_REGISTRY_PATH="$OUT/registry"
export ALLUSERSPROFILE="$OUT/ProgramData"
export MONO_IOMAP=all
export PROGDIR="$OUT/"
mkdir -p "$ALLUSERSPROFILE" "$OUT/home"
# HKEY_CURRENT_USER lives under $HOME/.mono/registry: keep it under out/ too.
export HOME="$OUT/home"
# Windows need a display: start one Xvfb for this out/ when none is set.
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:${XVFB_DISPLAY:-77}
  if ! xdpyinfo -display "$DISPLAY" >/dev/null 2>&1; then
    # A lock or socket left by an Xvfb that is gone would stop the new one.
    rm -f "/tmp/.X${DISPLAY#:}-lock" "/tmp/.X11-unix/X${DISPLAY#:}"
    (setsid Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp >"$OUT/xvfb.log" 2>&1 &)
    for i in $(seq 100); do xdpyinfo -display "$DISPLAY" >/dev/null 2>&1 && break; sleep 0.2; done
  fi
fi
