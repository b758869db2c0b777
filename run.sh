#!/usr/bin/env bash
# Builds and runs the shop on loopback.
#   ./run.sh start   installs what is missing, builds, loads db/ and starts PostgreSQL, the
#                    association-server stand-in (stubs/AmsServer, port 5055), fastcgi-mono-server4
#                    (port 9000) and nginx on http://127.0.0.1:8080/
#   ./run.sh test    start, run the tests in tests/, stop
#   ./run.sh stop    stops what start started
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
RUN=$ROOT/.run
export MONO_IOMAP=all

install_missing() {
    local missing=""
    command -v mono >/dev/null || missing="$missing mono-complete"
    command -v fastcgi-mono-server4 >/dev/null || missing="$missing mono-fastcgi-server4"
    command -v nginx >/dev/null || [ -x /usr/sbin/nginx ] || missing="$missing nginx-light"
    ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || missing="$missing postgresql"
    if [ -n "$missing" ]; then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
    fi
}

build() {
    dotnet build src/Shopping.csproj -nologo -v q
    dotnet build stubs/AmsServer/AmsServer.csproj -nologo -v q -o "$RUN/ams"
}

database() {
    local version
    version=$(ls /usr/lib/postgresql | sort -n | tail -1)
    [ -d "/etc/postgresql/$version/main" ] || pg_createcluster "$version" main
    if ! pg_ctlcluster "$version" main status >/dev/null 2>&1; then
        pg_ctlcluster "$version" main start
        echo "$version" >"$RUN/postgresql-started"
    fi
    for _ in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
    export PGOPTIONS="-c client_min_messages=warning"
    su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
SELECT 'CREATE ROLE shop LOGIN PASSWORD ''shop''' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'shop')\gexec
SELECT 'CREATE DATABASE shop OWNER shop' WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = 'shop')\gexec
\c shop
CREATE EXTENSION IF NOT EXISTS citext;
SQL
    PGPASSWORD=shop psql -q -h 127.0.0.1 -U shop -d shop -v ON_ERROR_STOP=1 -f db/schema.sql -f db/seed.sql
}

wait_for() {
    for _ in $(seq "$2"); do
        curl -sf -o /dev/null "$1" && return 0
        sleep 1
    done
    echo "not answering: $1" >&2
    return 1
}

start() {
    install_missing
    mkdir -p "$RUN/nginx-tmp"
    build
    database
    stop_site
    nohup dotnet "$RUN/ams/AmsServer.dll" --urls http://127.0.0.1:5055 >"$RUN/ams.log" 2>&1 </dev/null &
    echo $! >"$RUN/ams.pid"
    nohup fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 </dev/null &
    echo $! >"$RUN/fastcgi.pid"
    sed "s#@RUN@#$RUN#g; s#@ROOT@#$ROOT#g" nginx.conf >"$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf" >"$RUN/nginx-start.log" 2>&1 </dev/null || { cat "$RUN/nginx-start.log" >&2; exit 1; }
    wait_for http://127.0.0.1:5055/data/shipvia 60
    # the first request compiles the views: give it time
    wait_for http://127.0.0.1:8080/Footer/FAQ 300
    echo "The shop is running at http://127.0.0.1:8080/"
}

stop_site() {
    [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    for name in ams fastcgi; do
        [ -f "$RUN/$name.pid" ] && kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
        rm -f "$RUN/$name.pid"
    done
    for _ in $(seq 30); do
        port_open 5055 || port_open 9000 || port_open 8080 || return 0
        sleep 1
    done
}

stop_all() {
    stop_site
    if [ -f "$RUN/postgresql-started" ]; then
        pg_ctlcluster "$(cat "$RUN/postgresql-started")" main stop || true
        rm -f "$RUN/postgresql-started"
    fi
}

port_open() {
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

case "${1:-start}" in
    start) start ;;
    stop) stop_all ;;
    test)
        start
        status=0
        dotnet test tests/Shopping.Tests.csproj -nologo 2>&1 | tee "$RUN/test.log" || status=1
        stop_all
        count() { grep -oE "$1: +[0-9]+" "$RUN/test.log" | awk '{s += $2} END {print s + 0}'; }
        echo "$(count Passed) passed, $(count Failed) failed"
        exit $status ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
