#!/usr/bin/env bash
# Starts the stand-in Engage server with its data file on 127.0.0.1, then the app pointed at it.
# ENGAGE_SERVER_PORT (default 5080) and ENGAGE_DATA (default stubs/EngageServer/engage-data.json) may be set.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q -nologo Reporter/Host/Host.csproj >&2
dotnet build -v q -nologo stubs/EngageServer/EngageServer.csproj >&2
port=${ENGAGE_SERVER_PORT:-5080}
dotnet stubs/EngageServer/bin/Debug/net10.0/EngageServer.dll --port "$port" --data "${ENGAGE_DATA:-stubs/EngageServer/engage-data.json}" > "${TMPDIR:-/tmp}/engage-server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
export ENGAGE_AUTH_API_BASE="http://127.0.0.1:$port" ENGAGE_API_BASE="http://127.0.0.1:$port"
dotnet Reporter/Host/bin/Debug/net10.0/Reporter.Host.dll
