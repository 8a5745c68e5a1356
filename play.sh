#!/usr/bin/env bash
# Starts the game server stand-in on 127.0.0.1, then the game; the server stops when the game ends.
# Options are the player's: --server HOST, --data DIR, --country CC. Commands are read from stdin.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.sln -v q -nologo >&2
dotnet stubs/Server/bin/Debug/net10.0/Server.dll </dev/null >server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
dotnet player/bin/Debug/net10.0/Player.dll "$@"
