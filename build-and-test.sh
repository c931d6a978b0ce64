#!/bin/bash
# Builds the program, its stand-ins and the tests, then runs the tests under Mono (and Xvfb without a display).
set -e
cd "$(dirname "$0")"
dotnet build tests/UbiquityRuntimeCE.Tests -nologo -v q
dotnet build stubs/server -nologo -v q
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472)
x=""
[ -n "$DISPLAY" ] || x="xvfb-run -a"
# the tests run with a home folder of their own: the settings they write do not touch this user's
HOME=$(mktemp -d) MONO_IOMAP=all $x mono "$runner/xunit.console.exe" tests/UbiquityRuntimeCE.Tests/bin/Debug/net48/UbiquityRuntimeCE.Tests.dll -noshadow
