#!/usr/bin/env bash
# Starts the Scalable Server stand-in on 127.0.0.1 and runs the example against it; with --tls the
# stand-in serves TLS and the example pins the key it prints. PORT (7777) and LOGIN are settings.
# The example runs until Enter or the end of its input; the stand-in's output follows at the end.
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-7777}
tls=${1:-}
dotnet build TorsaNix.slnx --nologo -v q
log=$(mktemp)
dotnet stubs/ScalableServer/bin/Debug/net10.0/ScalableServer.dll "$port" $tls > "$log" 2>&1 &
server=$!
trap 'kill $server; echo "--- Scalable Server stand-in:"; cat "$log"; rm -f "$log"' EXIT
until grep -q listening "$log"; do
	kill -0 $server
	sleep 0.2
done
key=$(sed -n 's/^Public key: //p' "$log")
dotnet example/bin/Debug/net10.0/Example.dll --port "$port" --login "${LOGIN:-$(whoami)}" $tls --pin "$key"
