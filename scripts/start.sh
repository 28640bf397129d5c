#!/usr/bin/env bash
# Starts one program of out/ under Mono with the product's environment (a seeded registry and a display).
# Usage: bash scripts/start.sh bin/LogViewer.exe [args...]   (seeds the registry once; bash scripts/seed-registry.sh resets it)
set -e
source "$(dirname "$0")/env.sh"
[ -d "$MONO_REGISTRY_PATH" ] || bash "$ROOT/scripts/seed-registry.sh"
prog="$1"; shift
cd "$(dirname "$OUT/$prog")"
exec mono --debug "$OUT/$prog" "$@"
