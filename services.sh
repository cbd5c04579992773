#!/bin/bash
# Sourced by test.sh and start.sh: builds the stand-ins, creates the shop database from
# db/schema.sql and the sample rows of db/sample.sql, and starts the SQL Server stand-in,
# redis-server, the gateways stand-in (stubs/Gateways) and searchd on 127.0.0.1 (start_services),
# then the site web/ on 127.0.0.1:18080 (start_site); everything is stopped when the calling
# script exits.
export SHOP_ROOT=$PWD
export RUN_DIR=$SHOP_ROOT/.run
export SHOP_DB=$RUN_DIR/shop.db
export SPHINX_DIR=$RUN_DIR/sphinx
export MONO_IOMAP=all
PIDS=()

stop_services() {
    for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done
    [ -f "$SPHINX_DIR/searchd.pid" ] && searchd --config db/sphinx.conf --stopwait >/dev/null 2>&1 || true
}

wait_port() {
    for _ in $(seq 100); do
        (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0
        sleep 0.2
    done
    echo "nothing listens on port $1" >&2
    return 1
}

start_services() {
    trap stop_services EXIT
    rm -rf "$RUN_DIR" && mkdir -p "$RUN_DIR" "$SPHINX_DIR"
    dotnet build stubs/SqlServer -c Release -nologo -v q -o stubs/SqlServer/bin
    dotnet stubs/SqlServer/bin/SqlServer.dll --db "$SHOP_DB" --schema db/schema.sql
    dotnet stubs/SqlServer/bin/SqlServer.dll --db "$SHOP_DB" --schema db/sample.sql
    dotnet stubs/SqlServer/bin/SqlServer.dll --db "$SHOP_DB" --port 14330 > "$RUN_DIR/sqlserver.log" 2>&1 &
    PIDS+=($!)
    redis-server --bind 127.0.0.1 --port 6379 --save "" --appendonly no > "$RUN_DIR/redis.log" 2>&1 &
    PIDS+=($!)
    dotnet build stubs/Gateways -c Release -nologo -v q -o stubs/Gateways/bin
    dotnet stubs/Gateways/bin/Gateways.dll --sms 18601 --sms-account shopsms:smspwd:48661 \
        --top 18602 --jd 18603 --merchant 18604 > "$RUN_DIR/gateways.log" 2>&1 &
    PIDS+=($!)
    wait_port 14330 && wait_port 6379 && wait_port 18604
    # the index holds the sample products; tests that add products rebuild it with --rotate
    indexer --config db/sphinx.conf --all > "$RUN_DIR/indexer.log" 2>&1
    searchd --config db/sphinx.conf > "$RUN_DIR/searchd.log" 2>&1
}

# The site: RALDATIA.dll and its dependencies into web/bin/, served by the web-server stand-in
# (stubs/WebHost); returns once the storefront answers (its first request loads the catalogue).
start_site() {
    dotnet build src -c Release -nologo -v q
    dotnet build stubs/WebHost -c Release -nologo -v q
    mkdir -p web/bin && cp src/bin/Release/net48/*.dll web/bin/
    mono stubs/WebHost/bin/Release/net48/WebHost.exe web 18080 > "$RUN_DIR/site.log" 2>&1 &
    PIDS+=($!)
    wait_port 18080
    for _ in $(seq 100); do
        (exec 3<>/dev/tcp/127.0.0.1/18080 && printf 'GET / HTTP/1.0\r\n\r\n' >&3 && head -c 12 <&3 | grep -q ' 200') 2>/dev/null && return 0
        sleep 0.5
    done
    echo "the site does not answer on port 18080 (see $RUN_DIR/site.log)" >&2
    return 1
}
