#!/bin/sh
# Builds what the site needs and serves it on http://127.0.0.1:8080/ (stop.sh stops it).
set -e
cd "$(dirname "$0")"
dotnet build stubs/AjaxControlToolkit -v q -nologo
mkdir -p run/tmp
TMPDIR="$PWD/run/tmp" nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
nginx -p "$PWD" -c nginx.conf
echo "DuoSTATION: http://127.0.0.1:8080/"
