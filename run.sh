#!/usr/bin/env bash
# Starts the app here: builds it and the pty shim, starts the firmware feed and activation
# stand-ins on 127.0.0.1 and points the app at them, and runs the app with the shim preloaded (so
# the device stand-in's pty opens), under Xvfb when no display is set. The stand-ins end with it.
set -euo pipefail
cd "$(dirname "$0")"
[ -f stubs/ptyshim/bin/ptyshim.so ] || sh stubs/ptyshim/build.sh
for project in src/CymeMex/CymeMex.csproj stubs/FirmwareFeed stubs/ActivationServer; do
  dotnet build -v q -nologo -clp:ErrorsOnly "$project"
done
dotnet stubs/FirmwareFeed/bin/Debug/net10.0/FirmwareFeed.dll 8781 & feed=$!
dotnet stubs/ActivationServer/bin/Debug/net10.0/ActivationServer.dll 8790 & activation=$!
trap 'kill $feed $activation 2>/dev/null' EXIT
export CYMEMEX_FIRMWARE_FEED=${CYMEMEX_FIRMWARE_FEED:-http://127.0.0.1:8781/releases.json}
export CYMEMEX_ACTIVATION_URL=${CYMEMEX_ACTIVATION_URL:-http://127.0.0.1:8790/}
app=(env LD_PRELOAD="$PWD/stubs/ptyshim/bin/ptyshim.so" dotnet src/CymeMex/bin/Debug/net10.0/CymeMex.dll)
if [ -n "${DISPLAY:-}" ]; then "${app[@]}"; exit; fi
command -v xvfb-run >/dev/null || { apt-get update && apt-get install -y xvfb; }
xvfb-run -a -s "-screen 0 1440x900x24" "${app[@]}"
