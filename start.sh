#!/bin/sh
# Starts the web service on 127.0.0.1:PORT (default 8080): fastcgi-mono-server4 for the web root,
# nginx in front of it in the foreground. Creates the sample repository when it is missing.
PORT=${1:-8080}
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$ROOT/App_Data/run.$PORT
REPO=$ROOT/App_Data/Repository

if [ ! -d "$REPO" ]; then
	mkdir -p "$REPO/1"
	sqlite3 "$REPO/Admin.db" < "$ROOT/stubs/Repository/Admin.sql"
	sqlite3 "$REPO/1/Case.db" < "$ROOT/stubs/Repository/Case.sql"
fi
mkdir -p "$ROOT/App_Data/Reports" "$RUN"
rm -f "$RUN/mono.sock"
sed -e "s#@PORT@#$PORT#g" -e "s#@ROOT@#$ROOT#g" -e "s#@RUN@#$RUN#g" "$ROOT/nginx.conf" > "$RUN/nginx.conf"

fastcgi-mono-server4 /applications=/:"$ROOT" /socket=unix:"$RUN/mono.sock" &
MONO=$!
nginx -c "$RUN/nginx.conf" -g 'daemon off;' &
NGINX=$!
trap 'kill $MONO $NGINX 2>/dev/null' EXIT
trap 'exit 0' INT TERM
wait $NGINX
