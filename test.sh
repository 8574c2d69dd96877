#!/usr/bin/env bash
# Builds every project of SpeechFamily.sln and runs all tests: net10.0 test projects through
# dotnet test, net48 test projects (tests/*/bin/Debug/net48/*.Tests.dll) under Mono with xunit's console runner.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build SpeechFamily.sln -c Debug
dotnet test SpeechFamily.sln --no-build -c Debug
pkgs=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$pkgs/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  [ -e "$dll" ] || continue
  mono "$runner" "$dll"
done
