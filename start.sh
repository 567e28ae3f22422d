#!/usr/bin/env bash
# Starts BraneLix under Mono with the stand-ins of stubs/: two simulated registers on
# /dev/ttyUSB0 (in BraneLix.cfg) and /dev/ttyUSB1 (to be found), the fiscal data operators and
# the cloud account, all on 127.0.0.1. Ctrl+C or the menu's "Выход" ends everything.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$ROOT/run
DATA=/usr/share/.solrerex.id.data       # Mono's CommonApplicationData + .solrerex.id.data
CLOUD_PORT=${CLOUD_PORT:-8480}
FDO_PORT=${FDO_PORT:-7790}
mkdir -p "$RUN" "$DATA"

dotnet build "$ROOT/BraneLix.csproj" -o "$RUN/bin" -v q -nologo
gcc -shared -fPIC -O2 -o "$RUN/bin/libwinshim.so" "$ROOT/stubs/win32/winshim.c" -l:libgdiplus.so.0
gcc -shared -fPIC -O2 -o "$RUN/libptyshim.so" "$ROOT/stubs/device/ptyshim.c" -ldl
grep -q dllmap "$RUN/bin/BraneLix.exe.config" ||
    sed -i "/<\/configuration>/e cat '$ROOT/stubs/win32/dllmap.xml'" "$RUN/bin/BraneLix.exe.config"

# A firmware image newer than the registers' (the simulator reads its version from the start).
[ -f "$RUN/fw.img" ] || { printf 'FW 1.2.23\n' > "$RUN/fw.img"; head -c 65526 /dev/urandom >> "$RUN/fw.img"; }

trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
python3 "$ROOT/stubs/cloud/cloud.py" --port "$CLOUD_PORT" --data-dir "$RUN/cloud-data" \
    --fw "$RUN/fw.img" --fw-version 1.2.23 2>"$RUN/cloud.log" &
python3 "$ROOT/stubs/fdo/fdo.py" --ofd "$FDO_PORT" --oism $((FDO_PORT + 1)) --okp $((FDO_PORT + 2)) 2>"$RUN/fdo.log" &
python3 "$ROOT/stubs/device/sim.py" --link /dev/ttyUSB0 --mac 30-00-08-AA-00-01 --serial 0001234567890001 \
    --ver 1.2.22 --fdo-port "$FDO_PORT" --log "$RUN/sim1.log" &
python3 "$ROOT/stubs/device/sim.py" --link /dev/ttyUSB1 --mac 30-00-08-AA-00-02 --serial 0001234567890002 \
    --ver 1.2.22 --fdo-port "$FDO_PORT" --log "$RUN/sim2.log" &

[ -f "$DATA/BraneLix.cfg" ] || cat > "$DATA/BraneLix.cfg" <<CFG
{"fiscalComPorts":{"names":[]},
 "fiscals":[{"SocketPort":32040,"PiotPort":0,"FiscalMac":"30-00-08-AA-00-01"}],
 "httpClientCfg":{"baseAddressHttp":"http://127.0.0.1:$CLOUD_PORT","baseAddressHttps":"",
   "postApi":"/index.php?s=datastore","postApiDownloadFW":"/index.php?s=fwget"},
 "minLogLevel":1}
CFG

# The Windows path names that the program uses, as plain names in its working folder.
cd "$RUN"
ln -sfn "$DATA" 'c:\ProgramData\.solrerex.id.data\'
# SolrerexDkkt.cfg only when SolrerexDkkt is installed: Mono takes a dangling link for a file.
if [ -f "$DATA/SolrerexDkkt.cfg" ]; then
    ln -sf "$DATA/SolrerexDkkt.cfg" 'c:\ProgramData\.solrerex.id.data\SolrerexDkkt.cfg'
else
    rm -f 'c:\ProgramData\.solrerex.id.data\SolrerexDkkt.cfg'
fi

if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:99
    Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
    sleep 1
fi
pgrep -x trayer >/dev/null || trayer --edge bottom --align right --widthtype pixel --width 120 \
    --heighttype pixel --height 32 --transparent false >/dev/null 2>&1 &
sleep 1
PATH="$ROOT/stubs/win32:$PATH" LD_LIBRARY_PATH="$RUN/bin" LD_PRELOAD="$RUN/libptyshim.so" mono "$RUN/bin/BraneLix.exe"
