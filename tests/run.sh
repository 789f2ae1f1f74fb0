#!/usr/bin/env bash
# The README's test command: builds the solution and runs every test under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
xvfb-run -a dotnet test SolvoZa.slnx
