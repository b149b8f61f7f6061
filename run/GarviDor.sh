#!/bin/sh
# Serves an update package from 127.0.0.1 (python3 -m http.server), lays out an application folder
# (<app>/GarviDor/GarviDor.exe with its config and LocalVersion.xml, <app>/EvmeRix.exe) and runs the
# updater under Xvfb; xdotool presses Enter on its message box and, once EvmeRix's window is seen,
# stops the EvmeRix.exe that this update started. Then shows what the update left and removes it.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all
dotnet build -v q "$root/002_GarviDor/GarviDor.csproj" >/dev/null
dir=$(mktemp -d)
app=$dir/app
mkdir -p "$app/GarviDor" "$app/data" "$dir/srv" "$dir/pkg/CJYMAINAGENT.zip/data"
cp "$root"/002_GarviDor/bin/Debug/net48/* "$app/GarviDor"
echo "旧版本" >"$app/data/readme.txt"
# The main program, EvmeRix.exe (004_debugg), in the application folder.
dotnet build -v q "$root/004_debugg/debugg.csproj" >/dev/null
cp "$root"/004_debugg/bin/Debug/net48/* "$app"
# The package: CJYMAINAGENT.zip/ holds what is copied over the application folder.
echo "新版本" >"$dir/pkg/CJYMAINAGENT.zip/data/readme.txt"
head -c 2000000 /dev/urandom >"$dir/pkg/CJYMAINAGENT.zip/data/payload.bin"
(cd "$dir/pkg" && python3 -m zipfile -c "$dir/srv/CJYMAINAGENT.zip" CJYMAINAGENT.zip/)
python3 -u -m http.server 0 --bind 127.0.0.1 --directory "$dir/srv" >"$dir/server.log" 2>&1 &
server=$!
trap 'kill $server; rm -rf "$dir"' EXIT
while ! grep -q 'http://' "$dir/server.log"; do sleep 0.2; done
url=$(sed -n 's/.*(\(http:[^)]*\)).*/\1/p' "$dir/server.log" | head -1)
sed -i "s|http://127.0.0.1:8000/|$url|" "$app/GarviDor/GarviDor.exe.config"
echo "package: ${url}CJYMAINAGENT.zip  application folder: $app"
# EvmeRix.exe started by this update is the one whose command line holds this run's folder.
timeout 120 xvfb-run -a -s "-screen 0 1024x768x24 -noreset" sh -c 'cd "$1/GarviDor" && mono GarviDor.exe & pid=$!
  xdotool search --sync --onlyvisible --pid $pid --name SysMessageBox sleep 0.5 key --window %@ Return 2>/dev/null; wait $pid
  timeout 60 xdotool search --sync --name "^EvmeRix$" >/dev/null && echo "EvmeRix.exe started: its window is open"
  evmerix=$(pgrep -f "$1.EvmeRix[.]exe") && kill $evmerix' sh "$app"
sleep 1
echo "data/readme.txt: $(cat "$app/data/readme.txt")"
echo "LocalVersion.xml: $(grep '<version>' "$app/GarviDor/LocalVersion.xml")"
cat "$app"/GarviDor/Logs/*.txt
