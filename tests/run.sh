#!/usr/bin/env bash
# The README's test command: starts the mail servers, builds the solution and runs every test under Xvfb, then stops the servers.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
. tests/servers/servers.sh
trap 'servers_stop || true' EXIT
servers_start
log=$(mktemp)
rc=0
xvfb-run -a dotnet test SolvoZa.slnx 2>&1 | tee "$log" || rc=$?
# The closing line in the plain form: "N passed, N failed".
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/\2 passed, \1 failed/p' "$log"
rm -f "$log"
exit $rc
