#!/bin/sh
# Builds and starts MindTex on this machine, with the licence, trial and update requests pointed at
# the stand-in server (stubs/licence_server.py) on 127.0.0.1:8642. The built program keeps the
# maker's addresses; only this machine's copy of its config is pointed at the stand-in.
set -e
cd "$(dirname "$0")"
dotnet build src -v q -nologo
out=src/bin/Debug/net48
sed -i -e 's|http://dratevik.com/mindtex/server/|http://127.0.0.1:8642/mindtex/server/|' \
       -e 's|http://licensing.example/mindtex/server/|http://127.0.0.1:8642/mindtex/server/|' "$out/MindTex.exe.config"
python3 stubs/licence_server.py 8642 stubs/latest-version.txt > /dev/null &
server=$!
trap 'kill $server' EXIT
cd "$out" && MONO_IOMAP=all mono MindTex.exe "$@"
