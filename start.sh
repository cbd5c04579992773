#!/bin/bash
# The README's start command: builds the library, its stand-ins and the site's bin/, creates the
# shop database (db/schema.sql with the sample rows of db/sample.sql), starts on 127.0.0.1 the SQL
# Server stand-in, redis-server, the gateways stand-in, searchd (services.sh) and the site web/ on
# port 18080, prints the address and waits; Ctrl-C stops everything.
set -e
cd "$(dirname "$0")"
. ./services.sh
start_services
start_site
echo "The shop is on http://127.0.0.1:18080/ (admin: http://127.0.0.1:18080/admin/index.aspx, admin / admin123). Ctrl-C stops it."
wait
