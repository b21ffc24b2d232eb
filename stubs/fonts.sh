#!/usr/bin/env bash
# Stand-in for the Windows font registry key and font folder, which are not on this machine.
# Fills Mono's registry (MONO_REGISTRY_PATH) under HKLM\Software\Microsoft\Windows NT\CurrentVersion\Fonts
# with this machine's TrueType fonts ("<name> (TrueType)" -> file name), and links each file under
# its upper-case name, as SelectFont asks for it, in the font folder Mono gives, $HOME/.fonts.
# Usage: MONO_REGISTRY_PATH=DIR stubs/fonts.sh
set -eu
key="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/windows nt/currentversion/fonts"
fonts="$HOME/.fonts"
mkdir -p "$key" "$fonts"
{
  echo "<values>"
  find /usr/share/fonts -iname '*.ttf' | sort | while read -r file; do
    name=$(basename "$file")
    echo "<value name=\"${name%.*} (TrueType)\" type=\"string\">$name</value>"
    ln -sf "$file" "$fonts/${name^^}"
  done
  echo "</values>"
} > "$key/values.xml"
