#!/usr/bin/env bash
# Seeds Mono's registry under out/ from settings/registry/*.reg (a fresh registry each time).
set -e
source "$(dirname "$0")/env.sh"
rm -rf "$MONO_REGISTRY_PATH" "$HOME/.mono/registry"
mkdir -p "$OUT/tools"
[ "$OUT/tools/seedreg.exe" -nt "$ROOT/scripts/seedreg.cs" ] || mcs -nologo -out:"$OUT/tools/seedreg.exe" "$ROOT/scripts/seedreg.cs"
mono "$OUT/tools/seedreg.exe" "$ROOT"/settings/registry/*.reg
