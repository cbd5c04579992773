#!/bin/bash
# Builds the shop library, its stand-ins and its tests, starts on 127.0.0.1 what the tests talk
# to (services.sh: the SQL Server stand-in over a fresh database with the sample rows,
# redis-server, the gateways stand-in, searchd and the site), runs every test, and stops what it
# started.
set -e -o pipefail
cd "$(dirname "$0")"
. ./services.sh
dotnet build tests/RALDATIA.Tests -c Release -nologo -v q
start_services
start_site
dotnet test tests/RALDATIA.Tests -c Release --no-build -nologo | tee "$RUN_DIR/test.log"
# the summary as a plain closing line
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\), Skipped: *\([0-9]*\).*/tests: \2 passed, \1 failed, \3 skipped/p' "$RUN_DIR/test.log"
