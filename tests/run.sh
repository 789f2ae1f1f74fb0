#!/usr/bin/env bash
# The README's test command: starts the mail servers, builds the solution and runs every test under Xvfb, then stops the servers.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
. tests/servers/servers.sh
trap 'servers_stop || true' EXIT
servers_start
xvfb-run -a dotnet test SolvoZa.slnx
