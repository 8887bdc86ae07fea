#!/bin/sh
# Stops what start.sh started.
cd "$(dirname "$0")"
nginx -p "$PWD" -c nginx.conf -s stop
kill "$(cat run/fastcgi.pid)"
