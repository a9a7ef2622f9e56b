#!/usr/bin/env bash
# Builds the print assistant and runs its tests under Mono.
#   ./build.sh         build
#   ./build.sh test    build, then run the tests (fails when a test fails)
#   ./build.sh run     build, then start the program (Ctrl+C stops it)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')

case "${1:-build}" in
  build)
    dotnet build src/EltaRia.csproj -nologo -v q
    dotnet build stubs/ErpClient/ErpClient.csproj -nologo -v q
    dotnet build stubs/PrintComponents/PrintComponents.csproj -nologo -v q
    ;;
  test)
    dotnet build tests/EltaRia.Tests.csproj -nologo -v q
    dotnet build stubs/PrintComponents/PrintComponents.csproj -nologo -v q
    cd tests/bin/Debug/net48
    # the window tests need a display: a virtual one where there is none
    display=()
    if [ -z "${DISPLAY:-}" ]; then display=(xvfb-run -a -s "-screen 0 1280x900x24"); fi
    "${display[@]}" mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" EltaRia.Tests.dll -parallel none -noshadow
    ;;
  run)
    dotnet build src/EltaRia.csproj -nologo -v q
    dotnet build stubs/ErpClient/ErpClient.csproj -nologo -v q
    dotnet build stubs/PrintComponents/PrintComponents.csproj -nologo -v q
    cd src/bin/Debug/net48
    if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a -s "-screen 0 1280x900x24" mono EltaRia.exe; fi
    exec mono EltaRia.exe
    ;;
  *)
    echo "usage: $0 [build|test|run]" >&2
    exit 2
    ;;
esac
