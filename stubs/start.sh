#!/bin/bash
# 在替身环境中启动程序（需要 X 显示，例如 Xvfb :99 & export DISPLAY=:99）。
#   stubs/start.sh                      构建并启动主程序 ixlato.exe
#   stubs/start.sh updater URL EXE 名称   启动更新程序 Updater.exe
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$ROOT/ixlato" -nologo -v q
APP="$ROOT/ixlato/bin/Debug/net48"
export STUB_UPDATE_FILE="${STUB_UPDATE_FILE:-$APP/ixlato.exe}"
export IXLATO_STATE="${IXLATO_STATE:-$ROOT/build/state}"
. "$ROOT/stubs/env.sh"
trap 'kill $STUB_SERVER_PID' EXIT

if [ "$1" = "updater" ]; then
    shift
    mono "$APP/Updater.exe" "$@"
    exit
fi

# 程序的远程地址指向替身服务器（只改 Data/AppConfig.xml）
mkdir -p "$APP/Data"
python3 "$ROOT/stubs/config.py" "$APP/Data/AppConfig.xml" \
    "ThirdPartyTools/CloudSourceUrl=http://127.0.0.1:$STUB_PORT/catalog/fenlei.txt" \
    "AppSettings/UpdateCheckUrl=http://127.0.0.1:$STUB_PORT/update/update.json" \
    "AppSettings/AiApiBaseUrl=http://127.0.0.1:$STUB_PORT/ai"
mono "$APP/ixlato.exe"
# 程序更新后由更新程序重新启动的主程序也要用到替身服务器（替身服务器的命令行也含 ixlato.exe 的路径，不算）
while pgrep -f "$APP/(ixlato|Updater)\.exe" | grep -qvx "$STUB_SERVER_PID"; do sleep 1; done
