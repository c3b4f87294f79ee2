#!/usr/bin/env bash
# The start: builds DesktopTray and runs it under Mono. Where DISPLAY is unset, Xvfb and
# Debian's trayer (a notification area at the top left) stand in for the desktop session.
set -e
cd "$(dirname "$0")/.."
dotnet build src -v quiet -nologo
if [ -z "$DISPLAY" ]; then
    n=42
    while [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
    export DISPLAY=:$n
    Xvfb "$DISPLAY" -screen 0 1024x768x24 &
    trap 'kill $(jobs -p) 2>/dev/null' EXIT
    sleep 1
    trayer --edge top --align left --widthtype request --height 24 &
    sleep 1
fi
mono src/bin/Debug/net48/DesktopTray.exe
