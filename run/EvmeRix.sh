#!/bin/sh
# Builds EvmeRix, copies it into a fresh folder, makes there what it reads (run/EvmeRix-setup.py:
# the source and target databases, a Mono registry, install folders, desktop shortcuts) and starts
# it from that folder, where it loads RZ_InterFace.dll. Without a display it runs under Xvfb.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
if [ -z "$DISPLAY" ]; then exec xvfb-run -a -s "-screen 0 1024x768x24" "$0" "$@"; fi
export MONO_IOMAP=all
dotnet build -v q "$root/004_debugg/debugg.csproj" >/dev/null
dir=$(mktemp -d)
cp "$root"/004_debugg/bin/Debug/net48/* "$dir"
python3 "$root/run/EvmeRix-setup.py" "$dir"
export MONO_REGISTRY_PATH="$dir/registry" XDG_DESKTOP_DIR="$dir/Desktop" PUBLIC="$dir/Public"
echo "EvmeRix runs in $dir"
cd "$dir" && exec mono EvmeRix.exe
