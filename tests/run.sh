#!/usr/bin/env bash
# Builds the library and runs all its tests under Mono and Xvfb, with a HOME, registry and temp
# folder of the run's own, so that the machine's stay as they were.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/CSharpRPA.Tests -c Release
run=$(mktemp -d)
trap 'rm -rf "$run"' EXIT
mkdir -p "$run/home" "$run/registry" "$run/tmp"
export NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
HOME="$run/home" MONO_REGISTRY_PATH="$run/registry" TMPDIR="$run/tmp" MONO_IOMAP=all \
  xvfb-run -a dotnet test tests/CSharpRPA.Tests -c Release --no-build
