#!/usr/bin/env bash
# The one command that builds everything and runs all tests: bash scripts/test.sh
set -u
ROOT=$(cd "$(dirname "$0")/.." && pwd)
cd "$ROOT"
NUGET_ROOT=${NUGET_PACKAGES:-$HOME/.nuget/packages}
dotnet build Viewer.sln -nologo -clp:ErrorsOnly || exit 1
bash scripts/seed-registry.sh || exit 1
source scripts/env.sh
RUNNER="$NUGET_ROOT/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
total=0; failed=0; skipped=0; rc=0
for dll in "$OUT"/tests/*/*.Tests.dll; do
  [ -e "$dll" ] || continue
  xml="${dll%.dll}.results.xml"
  rm -f "$xml"
  mono "$RUNNER" "$dll" -noshadow -parallel none -xml "$xml" || rc=1
  [ -s "$xml" ] || { echo "$dll: the runner wrote no results"; failed=$((failed + 1)); rc=1; continue; }
  t=$(grep -o 'total="[0-9]*"' "$xml" | head -1 | tr -dc 0-9); f=$(grep -o 'failed="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
  k=$(grep -o 'skipped="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
  total=$((total + ${t:-0})); failed=$((failed + ${f:-0})); skipped=$((skipped + ${k:-0}))
done
[ "$total" -gt 0 ] || { echo "no test ran"; exit 1; }
echo "$((total - failed - skipped)) passed, $failed failed, $skipped skipped"
exit $rc
