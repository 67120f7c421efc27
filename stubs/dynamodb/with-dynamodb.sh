#!/usr/bin/env bash
# Runs a command beside the DynamoDB stand-in: installs dynalite when it is missing, starts it on
# 127.0.0.1 (a free port, or DYNAMODB_PORT), points AWS_ENDPOINT_URL_DYNAMODB at it, runs the
# command with this script's input, and stops the server afterwards.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
[ -d "$here/node_modules/dynalite" ] || (cd "$here" && npm ci --no-audit --no-fund --silent) >&2
log=$(mktemp)
node "$here/start.js" "${DYNAMODB_PORT:-0}" > "$log" 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null || true; rm -f "$log"' EXIT
for _ in $(seq 300); do grep -q "ready on" "$log" && break; sleep 0.1; done
port=$(sed -n 's/.*ready on 127\.0\.0\.1:\([0-9]*\).*/\1/p' "$log")
[ -n "$port" ] || { cat "$log" >&2; exit 1; }
export AWS_ENDPOINT_URL_DYNAMODB="http://127.0.0.1:$port"
"$@"
