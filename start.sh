#!/usr/bin/env bash
# Starts NewDiagTool with the stand-ins of stubs/: the printers in the background, then the
# program in its build folder; the stand-ins stop when the window closes.
# On this machine, under Xvfb: xvfb-run -a ./start.sh
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build -nologo -v q "$here/stubs/printers/Printers.csproj" >/dev/null
dotnet build -nologo -v q "$here/src/NewDiagTool.csproj" >/dev/null
cd "$here/src/bin/Debug"
mono "$here/stubs/printers/bin/Debug/Printers.exe" NewDiagTool.exe.config "$here/stubs/printers/printers.txt" &
trap "kill $!" EXIT
sleep 1
mono NewDiagTool.exe
