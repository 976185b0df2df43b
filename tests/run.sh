#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, in a virtual display where there is none.
# Arguments go on to the xunit console runner, e.g. -class Tests.ProviderTests
set -eu
cd "$(dirname "$0")/.."
dotnet build -nologo -v q ElviLia.slnx
# The tests save user settings: keep them away from the user's own
export XDG_CONFIG_HOME="$(mktemp -d)"
trap 'rm -rf "$XDG_CONFIG_HOME"' EXIT
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
run=(mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none "$@")
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${run[@]}"; else "${run[@]}"; fi
