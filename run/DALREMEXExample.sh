#!/bin/sh
# Starts the deduction-platform stand-in, then runs the DALREMEX example against it as taxpayer
# 91130100MA0DEMO01X of stubs/Platform/invoices.json (login, query, selection, statistics,
# confirmation summary, a licensed job stopping at the licence refusal, quit).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all
dotnet build -v q "$root/examples/DALREMEXExample/DALREMEXExample.csproj" >/dev/null
dir=$(mktemp -d)
python3 "$root/stubs/Platform/platform.py" 0 >"$dir/url" 2>"$dir/platform.log" &
platform=$!
trap 'kill $platform' EXIT
while [ ! -s "$dir/url" ]; do sleep 0.2; done
cd "$root/examples/DALREMEXExample/bin/Debug/net48"
mono DALREMEXExample.exe "$(cat "$dir/url")" 91130100MA0DEMO01X
