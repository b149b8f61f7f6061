#!/bin/sh
# Starts the client-information service stand-in, then runs `UninstallMsg RZ` against it in a
# folder holding UserBin.dll and Config.ini made for the run, and shows what the service received.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all
dotnet build -v q "$root/005_UninstallMsg/UninstallMsg.csproj" >/dev/null
dir=$(mktemp -d)
cp "$root"/005_UninstallMsg/bin/Debug/net48/* "$dir"
python3 "$root/stubs/ClientInfoService/service.py" 0 "$dir/received.jsonl" >"$dir/url" 2>"$dir/service.log" &
service=$!
trap 'kill $service; rm -rf "$dir"' EXIT
while [ ! -s "$dir/url" ]; do sleep 0.2; done
printf '[系统]\n接口地址=%s\n企业编号=B0001\n程序版本=2.3.1\n[采集规则]\n是否自动采集=1\n' "$(cat "$dir/url")" >"$dir/UserBin.dll"
printf '[设置]\n企业名称=测试企业有限公司\n税号=91110000123456789X\n开票机号=0\n[系统]\n上次发送数据时间=2026-12-01 10:00:00\n' >"$dir/Config.ini"
(cd "$dir" && mono UninstallMsg.exe RZ)
echo "service received:"
cat "$dir/received.jsonl"
