#!/usr/bin/env bash
# Stand-in for the cloud DynamoDB: stops the moto server that start.sh started, by the pid it kept.
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
PIDFILE="${DYNAMODB_PIDFILE:-$HERE/.pid}"

if [ ! -f "$PIDFILE" ]; then
    echo "dynamodb stand-in: no pid file $PIDFILE" >&2
    exit 0
fi
PID="$(cat "$PIDFILE")"
if kill -0 "$PID" 2>/dev/null; then
    kill "$PID"
    for _ in $(seq 50); do kill -0 "$PID" 2>/dev/null || break; sleep 0.1; done
    echo "dynamodb stand-in stopped (pid $PID)" >&2
fi
rm -f "$PIDFILE"
