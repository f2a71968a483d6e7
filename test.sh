#!/usr/bin/env bash
# Builds both parts (with the device stand-in stubs/coredll.c) and runs their tests under Mono,
# with an NTP server on 127.0.0.1 for the licensing tests: Debian's chrony serving this machine's
# clock, started here and stopped at the end.
set -euo pipefail
cd "$(dirname "$0")"
ntp=$(mktemp -d)
cat > "$ntp/chrony.conf" <<CONF
bindaddress 127.0.0.1
allow 127.0.0.1
local stratum 10
cmdport 0
pidfile $ntp/chronyd.pid
CONF
PATH="$PATH:/usr/sbin" chronyd -x -u root -f "$ntp/chrony.conf"
trap 'kill "$(cat "$ntp/chronyd.pid")"; rm -rf "$ntp"' EXIT
dotnet build MobileLines.slnx
xvfb-run -a dotnet test MobileLines.slnx --no-build -m:1
