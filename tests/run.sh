#!/usr/bin/env bash
# Builds the library and runs all its tests under Mono and Xvfb, with the stand-ins of stubs/ up
# and a HOME, registry and temp folder of the run's own.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/CSharpRPA.Tests -c Release
# The tests run in a time zone that observes daylight saving now, so local time is not base UTC
# offset time.
for zone in Australia/Sydney Europe/Berlin; do
  [ "$(TZ=$zone python3 -c 'import time; print(time.localtime().tm_isdst)')" != 1 ] || export TZ=$zone
done
MONO_IOMAP=all bash stubs/with-standins.sh xvfb-run -a dotnet test tests/CSharpRPA.Tests -c Release --no-build
