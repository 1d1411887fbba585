#!/usr/bin/env bash
# Installs what is missing, starts the controller stand-in, builds the library, the example and
# the tests, and runs the tests under Mono. Exits non-zero on a failure.
set -e
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || [ ! -f /usr/lib/mono/4.5/System.Windows.Forms.dll ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel libmono-system-windows-forms4.0-cil
fi
bash stubs/controller.sh
dotnet build example
dotnet build tests/EMUtils.Tests
MONO_IOMAP=all mono tests/EMUtils.Tests/bin/Debug/net48/EMUtils.Tests.exe
