# 替身环境（用 . stubs/env.sh 载入）：启动命令和测试都用它。
#   IXLATO_STATE   本次运行的状态目录（默认新建一个临时目录）
#   STUB_PORT      替身服务器端口（默认 8765）
# 建立：Windows程序名称的链接目录（放在 PATH 最前），注册表种子（MONO_REGISTRY_PATH 与 HOME），
#       替身服务器（127.0.0.1:$STUB_PORT），命令记录文件 $WINSTUB_LOG。
STUBS_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export IXLATO_STATE="${IXLATO_STATE:-$(mktemp -d /tmp/ixlato-state.XXXXXX)}"
mkdir -p "$IXLATO_STATE"
export STUB_PORT="${STUB_PORT:-8765}"
export WINSTUB_LOG="$IXLATO_STATE/commands.log"
export MONO_IOMAP=all

# 小程序（第三方软件包和更新文件的内容）
STUB_BUILD="$(dirname "$STUBS_DIR")/build/stubs"
mkdir -p "$STUB_BUILD"
[ -f "$STUB_BUILD/TinyTool.exe" ] || dotnet build -nologo -v q "$STUBS_DIR/TinyTool" -o "$STUB_BUILD" >/dev/null

# user32/kernel32 的替身（libuser32.so 经 LD_LIBRARY_PATH 找到，kernel32 的函数经 MONO_CONFIG 的 dllentry）
for lib in user32 kernel32; do
    [ "$STUB_BUILD/lib$lib.so" -nt "$STUBS_DIR/native/$lib.c" ] ||
        gcc -shared -fPIC -O2 -o "$STUB_BUILD/lib$lib.so" "$STUBS_DIR/native/$lib.c" -lX11 -lXtst -lXss -lpthread
done
export LD_LIBRARY_PATH="$STUB_BUILD${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
entry='<dllentry dll="'"$STUB_BUILD"'/libkernel32.so" name="NAME" target="NAME"/>'
sed "s|<dllmap dll=\"i:kernel32.dll\">|&${entry//NAME/SetSystemTime}${entry//NAME/GetModuleHandle}|" \
    /etc/mono/config > "$IXLATO_STATE/mono-config"
export MONO_CONFIG="$IXLATO_STATE/mono-config"

# Windows 程序
mkdir -p "$IXLATO_STATE/winbin"
while IFS= read -r name; do
    [ -n "$name" ] && ln -sf "$STUBS_DIR/winbin/record" "$IXLATO_STATE/winbin/$name"
done < "$STUBS_DIR/winbin/names.txt"
export PATH="$IXLATO_STATE/winbin:$PATH"

# 服务控制管理器和 WMI Win32_Service 的服务表；netsh 的防火墙规则
export WINSTUB_SERVICES="$IXLATO_STATE/services.txt"
cp -n "$STUBS_DIR/services.txt" "$WINSTUB_SERVICES"

# 注册表：HKLM 在 MONO_REGISTRY_PATH，HKCU 在 $HOME/.mono/registry
export MONO_REGISTRY_PATH="$IXLATO_STATE/registry"
export HOME="$IXLATO_STATE/home"
mkdir -p "$MONO_REGISTRY_PATH" "$HOME/.mono/registry" "$HOME/Desktop"
cp -rn "$STUBS_DIR/registry/LocalMachine" "$MONO_REGISTRY_PATH/"
cp -rn "$STUBS_DIR/registry/CurrentUser" "$HOME/.mono/registry/"

# 替身服务器
export STUB_UPDATE_FILE="${STUB_UPDATE_FILE:-$STUB_BUILD/TinyTool.exe}"
python3 "$STUBS_DIR/server.py" --port "$STUB_PORT" --tiny "$STUB_BUILD/TinyTool.exe" --update-file "$STUB_UPDATE_FILE" > "$IXLATO_STATE/server.log" 2>&1 &
STUB_SERVER_PID=$!
# 繁忙的机器上启动可能较慢，最多等 60 秒；没有启动时不留下替身服务器
for i in $(seq 600); do grep -q "stub server" "$IXLATO_STATE/server.log" 2>/dev/null && break; kill -0 $STUB_SERVER_PID 2>/dev/null || break; sleep 0.1; done
grep -q "stub server" "$IXLATO_STATE/server.log" || { kill $STUB_SERVER_PID 2>/dev/null || true; cat "$IXLATO_STATE/server.log" >&2; echo "替身服务器没有启动（端口 $STUB_PORT 或 UDP 123 已被占用？）" >&2; return 1; }
