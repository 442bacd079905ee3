#!/usr/bin/env bash
# Installs what is missing (Mono from Debian), builds every project and runs the tests under Mono.
set -eo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || [ ! -f /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi
dotnet build example/ImportExample/ImportExample.csproj -nologo -v q
dotnet build tests/ImporterClassLibrary.Tests/ImporterClassLibrary.Tests.csproj -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
MONO_IOMAP=all mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/ImporterClassLibrary.Tests/bin/Debug/net48/ImporterClassLibrary.Tests.dll -noshadow "$@"
