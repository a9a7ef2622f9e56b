#!/usr/bin/env bash
# Builds the print assistant and runs its tests under Mono.
#   ./build.sh         build
#   ./build.sh test    build, then run the tests (fails when a test fails)
#   ./build.sh run     build, then start the program (开始→退出 ends it)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')

# Each platform's component: the zip the download host serves it in, and its folder and executable name (as
# PrintPlatEnums declares them). Installed with the program are all but the last two, which are left for the
# download job.
components="cn:CnPrintClient jd:JdPrintClient wph:WphPrintClient pdd:PddPrintClient dy:DyPrintClient ks:KsPrintClient
            hw:HwPrintClient mt:MtPrintClient xhs:XhsPrintClient akc:AkcPrintClient sph:SphPrintClient dw:DwPrintClient"
not_installed="SphPrintClient DwPrintClient"

# The stand-ins the program works with: the component stand-in bundled with mkbundle as each platform's native
# executable, the download host's files, and the explorer stand-in. $1: the program folder to install into.
standins() {
    dotnet build stubs/ErpClient/ErpClient.csproj -nologo -v q
    dotnet build stubs/PrintComponents/PrintComponents.csproj -nologo -v q
    dotnet build stubs/DownloadHost/Setup/Setup.csproj -nologo -v q
    local bin=stubs/PrintComponents/bin/Debug/net48 bundles=stubs/PrintComponents/bin/bundle
    local site=stubs/DownloadHost/bin/site/print-assistant
    mkdir -p "$bundles" "$site"
    if [ ! -f "$bundles/PrintComponents" ] || [ "$bin/PrintComponents.exe" -nt "$bundles/PrintComponents" ]; then
        (cd "$bin" && mkbundle --simple -o ../../bundle/PrintComponents PrintComponents.exe --deps -L . \
            -L /usr/lib/mono/4.5 -L /usr/lib/mono/4.5/Facades --machine-config /etc/mono/4.5/machine.config \
            --config /etc/mono/config >/dev/null)
    fi
    cp stubs/DownloadHost/UpgradeClient.xml stubs/DownloadHost/Setup/bin/Debug/net48/EltaRiaSetup.exe "$site/"
    for c in $components; do
        local zip=${c%%:*} name=${c#*:}
        mkdir -p "$bundles/$name"
        ln -f "$bundles/PrintComponents" "$bundles/$name/$name.exe"
        if [ ! -f "$site/$zip.zip" ] || [ "$bundles/PrintComponents" -nt "$site/$zip.zip" ]; then
            python3 -c "import sys, zipfile; zipfile.ZipFile(sys.argv[1], 'w', zipfile.ZIP_DEFLATED, compresslevel=1).write(sys.argv[2], sys.argv[3])" \
                "$site/$zip.zip" "$bundles/PrintComponents" "$name/$name.exe"
        fi
        case " $not_installed " in
            *" $name "*) ;;
            *) mkdir -p "$1/$name" && ln -f "$bundles/$name/$name.exe" "$1/$name/$name.exe" ;;
        esac
    done
    cp stubs/Explorer/explorer.exe "$1/"
}

case "${1:-build}" in
  build)
    dotnet build src/EltaRia.csproj -nologo -v q
    standins src/bin/Debug/net48
    ;;
  test)
    dotnet build tests/EltaRia.Tests.csproj -nologo -v q
    standins tests/bin/Debug/net48
    cd tests/bin/Debug/net48
    # the window tests need a display: a virtual one where there is none
    display=()
    if [ -z "${DISPLAY:-}" ]; then display=(xvfb-run -a -s "-screen 0 1280x900x24"); fi
    "${display[@]}" mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" EltaRia.Tests.dll -parallel none -noshadow
    ;;
  run)
    dotnet build src/EltaRia.csproj -nologo -v q
    standins src/bin/Debug/net48
    cd src/bin/Debug/net48
    if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a -s "-screen 0 1280x900x24" mono EltaRia.exe; fi
    exec mono EltaRia.exe
    ;;
  *)
    echo "usage: $0 [build|test|run]" >&2
    exit 2
    ;;
esac
