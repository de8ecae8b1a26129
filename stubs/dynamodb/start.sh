#!/usr/bin/env bash
# Stand-in for the cloud DynamoDB: starts moto's DynamoDB server on 127.0.0.1, creates Pursuit's seven
# tables (prefix Gartevan_Dev.) and prints the settings that point the app at it.
#   eval "$(stubs/dynamodb/start.sh)"     # port: $DYNAMODB_PORT (default 8000)
#   stubs/dynamodb/stop.sh                # stops it by the pid kept in $DYNAMODB_PIDFILE (default stubs/dynamodb/.pid)
# Standard output carries only the export lines; progress goes to standard error; the log is in /tmp.
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
PORT="${DYNAMODB_PORT:-8000}"
PIDFILE="${DYNAMODB_PIDFILE:-$HERE/.pid}"
LOG="/tmp/pursuit-dynamodb-$PORT.log"
ENDPOINT="http://127.0.0.1:$PORT"

if ! python3 -c "import flask_cors" 2>/dev/null; then
    pip install flask-cors >&2
fi

if [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; then
    echo "dynamodb stand-in already running (pid $(cat "$PIDFILE"))" >&2
elif (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
    echo "dynamodb stand-in: port $PORT is taken by another server (set DYNAMODB_PORT)" >&2
    exit 1
else
    nohup python3 -m moto.server -H 127.0.0.1 -p "$PORT" >"$LOG" 2>&1 &
    echo $! >"$PIDFILE"
    echo "dynamodb stand-in started (pid $!, log $LOG)" >&2
fi

# dummy keys: moto takes any; they are set for the table creation below only
AWS_ACCESS_KEY_ID=standin AWS_SECRET_ACCESS_KEY=standin \
    python3 "$HERE/tables.py" "$ENDPOINT" "$(cat "$PIDFILE")" >&2

echo "export AWS_ENDPOINT_URL_DYNAMODB=$ENDPOINT"
echo "export AWS_REGION=us-west-2"
