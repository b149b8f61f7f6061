#!/bin/sh
# Starts the deduction-platform stand-in and the key's signing service stand-in (port 28000, a USB
# key of taxpayer 91130100MA0DEMO01X with PIN 12345678), then runs the DALREMEX example against them
# as that taxpayer of stubs/Platform/invoices.json (key login, query, selection, statistics,
# confirmation summary, a licensed job stopping at the licence refusal, quit).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all
dotnet build -v q "$root/examples/DALREMEXExample/DALREMEXExample.csproj" >/dev/null
dir=$(mktemp -d)
python3 "$root/stubs/Platform/platform.py" 0 >"$dir/url" 2>"$dir/platform.log" &
platform=$!
printf 'nsrsbh=91130100MA0DEMO01X\npin=12345678\nalg=0\n' >"$dir/UsbKey.txt"
python3 "$root/stubs/SigningService/service.py" 28000 "$dir/UsbKey.txt" >"$dir/signing" 2>"$dir/signing.log" &
signing=$!
trap 'kill $platform $signing 2>/dev/null; rm -rf "$dir"' EXIT
# Waits for both to print their address; a stand-in that has exited (a port taken, say) ends the run
# with its error.
while [ ! -s "$dir/url" ] || [ ! -s "$dir/signing" ]; do
  kill -0 $platform 2>/dev/null || { cat "$dir/platform.log" >&2; exit 1; }
  kill -0 $signing 2>/dev/null || { cat "$dir/signing.log" >&2; exit 1; }
  sleep 0.2
done
cd "$root/examples/DALREMEXExample/bin/Debug/net48"
mono DALREMEXExample.exe "$(cat "$dir/url")" 91130100MA0DEMO01X 12345678
