#!/usr/bin/env bash
# Starts HR Extractor Bases on this machine: builds it, points its config at the stand-in
# installation (stubs/instalacion), starts the SQL Server stand-in with the user and password of
# that installation's Enterprise.xml files, and runs the program under Mono in a scratch folder.
set -e
raiz=$(cd "$(dirname "$0")" && pwd)
bash "$raiz/setup.sh"
dotnet build "$raiz/src" -v q -nologo
dotnet build "$raiz/stubs/SqlServer" -v q -nologo
exe="$raiz/src/bin/Debug/net48/HRExtractorBases.exe"
sed -i "s|key=\"RutaInstalacion\" value=\"[^\"]*\"|key=\"RutaInstalacion\" value=\"$raiz/stubs/instalacion\"|" "$exe.config"
mono "$raiz/stubs/SqlServer/bin/Debug/net48/SqlServer.exe" hrsql hr.2021 "$raiz/stubs/SqlServer/data" &
servidor=$!
trap 'kill $servidor' EXIT
trabajo="${TMPDIR:-/tmp}/HRExtractorBases"
mkdir -p "$trabajo"
cd "$trabajo"
echo "Working folder: $trabajo"
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then mono "$exe"; else xvfb-run -a mono "$exe"; fi
