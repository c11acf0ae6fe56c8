#!/bin/bash
# The example's start command: bash example/run.sh FILE [arguments], e.g. bash example/run.sh big.bin /pl:1
# Builds the example, makes a fresh root folder (BRG_ROOT) with the shipped INI files and the
# bucket's folder, starts the relay stand-in on a free port, sends FILE and stops the relay.
set -e
cd "$(dirname "$0")/.."
FILE=$(realpath "$1")
shift
dotnet build example/Example.csproj -nologo -v q -clp:ErrorsOnly
export BRG_ROOT=$(mktemp -d)
PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mkdir -p "$BRG_ROOT/INI" "$BRG_ROOT/S3/file-bucket"
cp src/INI/DTSEnvironments.ini "$BRG_ROOT/INI/"
sed "s/:8080/:$PORT/" stubs/INI/UCSRelay.ini > "$BRG_ROOT/INI/UCSRelay.ini"
python3 -m http.server --bind 127.0.0.1 --directory stubs/relay "$PORT" > /dev/null 2>&1 &
trap "kill $!" EXIT
set +e
mono example/bin/Debug/net48/Example.exe /dc:FILE01 "/f:$FILE" "$@"
STATUS=$?
echo "BRG_ROOT=$BRG_ROOT"
exit $STATUS
