#!/bin/bash
# Builds the shop library, its stand-ins and its tests, starts on 127.0.0.1 what the tests talk
# to (services.sh: the SQL Server stand-in over a fresh database with the sample rows,
# redis-server, the gateways stand-in, searchd and the site), runs every test, and stops what it
# started.
set -e
cd "$(dirname "$0")"
. ./services.sh
dotnet build tests/RALDATIA.Tests -c Release -nologo -v q
start_services
start_site
dotnet test tests/RALDATIA.Tests -c Release --no-build -nologo
