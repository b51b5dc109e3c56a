# Sets up the stand-ins of the hosts the programs expect, for a run on this machine.
# Source it from the repository root after building:  . stubs/hosts.sh
# - installs the forms program stand-in (registry value, ini, data folder, LD.txt) into $MIRATIX_HOSTS/ZALDERENForms;
# - puts the programs the launcher starts by their quoted names on PATH;
# - puts the updater's file copier and the launcher on PATH by the names the updater uses;
# - marks the desktop app as installed beside the launcher;
# - puts the netsh stand-in on PATH (its state in $MIRATIX_HOSTS/netsh-state.txt);
# - sets up the ActiveSync stand-in and a Windows Mobile device that is the folder $RAPI_DEVICE_FOLDER.
export MONO_IOMAP=all
export MIRATIX_HOSTS="${MIRATIX_HOSTS:-${TMPDIR:-/tmp}/miratix-hosts}"
_stubs="$(cd "$(dirname "${BASH_SOURCE:-$0}")" && pwd)"
mkdir -p "$MIRATIX_HOSTS/bin"
mono "$_stubs/ZALDERENForms/bin/Debug/net48/ZALDERENForms.exe" /install "$MIRATIX_HOSTS/ZALDERENForms"
# Mono finds a program named "X" (quotes included) only as a file of that name on PATH; through
# shell execute it looks for ""X"" and splits the name at a space, so each name gets both forms.
for _name in ElbeNor "MiraTixion Manager"; do
  ln -sf "$_stubs/started-program.sh" "$MIRATIX_HOSTS/bin/\"$_name\""
  ln -sf "$_stubs/started-program.sh" "$MIRATIX_HOSTS/bin/\"\"${_name%% *}$( [ "${_name#* }" = "$_name" ] && printf '""' )"
done
printf '#!/bin/sh\nexec mono "%s/../013_DaldaNor/bin/Debug/net48/DaldaNor.exe" "$@"\n' "$_stubs" > "$MIRATIX_HOSTS/bin/\"DaldaNor\""
chmod +x "$MIRATIX_HOSTS/bin/\"DaldaNor\""
ln -sf "$MIRATIX_HOSTS/bin/\"DaldaNor\"" "$MIRATIX_HOSTS/bin/\"\"DaldaNor\"\""
# The updater hands over to the file copier, which restarts the launcher by name.
printf '#!/bin/sh\nexec mono "%s/ZALDERENSilentFileCopier/bin/Debug/net48/ZALDERENSilentFileCopier.exe" "$@"\n' "$_stubs" > "$MIRATIX_HOSTS/bin/ZALDERENSilentFileCopier"
printf '#!/bin/sh\nexec mono "%s/../009_ValdaTra/bin/Debug/net48/ValdaTra.exe" "$@"\n' "$_stubs" > "$MIRATIX_HOSTS/bin/ValdaTra"
chmod +x "$MIRATIX_HOSTS/bin/ZALDERENSilentFileCopier" "$MIRATIX_HOSTS/bin/ValdaTra"
_launcher="$_stubs/../009_ValdaTra/bin/Debug/net48"
[ -e "$_launcher/ElbeNor.exe" ] || cp "$_stubs/started-program.sh" "$_launcher/ElbeNor.exe"
export PATH="$MIRATIX_HOSTS/bin:$_stubs/netsh:$PATH"
export RAPI_DEVICE_FOLDER="$MIRATIX_HOSTS/device"
mkdir -p "$RAPI_DEVICE_FOLDER"
[ -f "$RAPI_DEVICE_FOLDER/StoreSize" ] || echo 67108864 > "$RAPI_DEVICE_FOLDER/StoreSize"
mono "$_stubs/ActiveSync/bin/Debug/net48/CEAPPMGR.exe" /setup "$MIRATIX_HOSTS/ActiveSync"
unset _stubs _name _launcher
