#!/usr/bin/env bash
# Builds every project into bin/ with the Win32 stand-in beside them, then runs the tests
# under Xvfb. "./build.sh nobuild" only runs the tests; "./build.sh notest" only builds.
set -euo pipefail
cd "$(dirname "$0")"
if [ "${1:-}" != nobuild ]; then
  dotnet build tests/CyleTia.Tests.csproj -nologo -v q
  dotnet build projects/CyleTia.Client.Loader/CyleTia.Client.Loader.csproj -nologo -v q
  dotnet build examples/ControlsExample/ControlsExample.csproj -nologo -v q
  for lib in user32 gdi32 kernel32 dwmapi; do
    gcc -shared -fPIC -O2 -o "bin/lib$lib.so" stubs/win32/win32.c
  done
fi
[ "${1:-}" = notest ] && exit 0
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)
# The tests get a fresh registry and settings folder, so they neither read nor change the loader's own.
state=$(mktemp -d)
trap 'rm -rf "$state"' EXIT
MONO_REGISTRY_PATH="$state/registry" XDG_DATA_HOME="$state/data" \
  xvfb-run -a mono "$runner/xunit.console.exe" bin/CyleTia.Tests.dll -noshadow -appdomains denied
