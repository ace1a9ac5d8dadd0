#!/usr/bin/env bash
# Builds the library and runs all its tests under Mono and Xvfb, with the stand-ins of stubs/ up
# and a HOME, registry and temp folder of the run's own.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/CSharpRPA.Tests -c Release
MONO_IOMAP=all bash stubs/with-standins.sh xvfb-run -a dotnet test tests/CSharpRPA.Tests -c Release --no-build
