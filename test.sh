#!/bin/bash
# Builds the shop library and its tests, starts redis-server on 127.0.0.1 for them, runs every
# test, and stops what it started.
set -e
cd "$(dirname "$0")"
dotnet build tests/RALDATIA.Tests -c Release -nologo -v q
redis-server --bind 127.0.0.1 --port 6379 --save "" --appendonly no > /dev/null &
trap "kill $!" EXIT
sleep 1
dotnet test tests/RALDATIA.Tests -c Release --no-build -nologo
