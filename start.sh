#!/usr/bin/env bash
# Starts NewDiagTool with the stand-ins of stubs/: the printers in the background, the font
# registry and folder, then the program in its build folder; the printers stop when the window closes.
# On this machine, under Xvfb: xvfb-run -a -s "-screen 0 1280x1024x24" ./start.sh
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build -nologo -v q "$here/stubs/printers/Printers.csproj" >/dev/null
dotnet build -nologo -v q "$here/src/NewDiagTool.csproj" >/dev/null
cd "$here/src/bin/Debug"
mono "$here/stubs/printers/bin/Debug/Printers.exe" NewDiagTool.exe.config "$here/stubs/printers/printers.txt" &
trap "kill $!" EXIT
export MONO_REGISTRY_PATH="$PWD/registry"
"$here/stubs/fonts.sh"
sleep 1
mono NewDiagTool.exe
