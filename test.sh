#!/bin/bash
# Builds the shop library and its tests and runs every test.
set -e
cd "$(dirname "$0")"
dotnet build tests/RALDATIA.Tests -c Release -nologo -v q
dotnet test tests/RALDATIA.Tests -c Release --no-build -nologo
