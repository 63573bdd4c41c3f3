#!/usr/bin/env bash
# Installs the stand-ins that XNetAPI needs on a machine without Windows or the gateway server:
# libkernel32.so and libshell32.so where Mono finds them, the server stand-in X_Net_Windows, and
# the server's data files (config.ini, Serial.ini, support.ini) in /usr/share/XINJE/XNET.
# Runs as root; running it again is harmless.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

gcc -shared -fPIC -O2 -o /usr/local/lib/libkernel32.so "$here/kernel32.c"
gcc -shared -fPIC -O2 -o /usr/local/lib/libshell32.so "$here/shell32.c"
ldconfig

dotnet build "$here/X_Net_Windows/X_Net_Windows.csproj" -c Release -nologo -v q
server="$here/X_Net_Windows/bin/Release/net10.0"

data=/usr/share/XINJE/XNET
mkdir -p "$data"
cp "$here/XNET/Serial.ini" "$here/XNET/support.ini" "$data/"
cat > "$data/config.ini" <<INI
[common]
serverPath=$server
serverName=X_Net_Windows
INI
