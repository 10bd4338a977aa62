#!/bin/bash
# ./run.sh start : builds the portal and serves it at http://127.0.0.1:8080/portal/default.aspx
#                  with the gateway stand-in's database web/App_Data/gateway.db.
# ./run.sh test  : builds everything, serves the portal on 127.0.0.1:8181 with a fresh gateway
#                  database, runs all tests and stops the portal.
set -e
cd "$(dirname "$0")"
ROOT=$PWD

build() {
    dotnet build TIPortal.csproj -nologo -v q
}

# serve PORT RUNDIR: fastcgi-mono-server4 behind nginx, both on 127.0.0.1.
serve() {
    local port=$1 run=$2 fcgi=$(($1 + 1000))
    mkdir -p "$run"
    cat > "$run/nginx.conf" <<CONF
daemon off;
master_process off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
    fastcgi-mono-server4 /applications=/portal:$ROOT/web /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    nginx -c "$run/nginx.conf" &
    echo $! > "$run/nginx.pid.bg"
    for i in $(seq 1 120); do
        curl -sf -o /dev/null "http://127.0.0.1:$port/portal/default.aspx" && return 0
        sleep 1
    done
    echo "the portal did not start" >&2
    return 1
}

stop() {
    local run=$1
    kill "$(cat "$run/nginx.pid.bg")" "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
}

case "$1" in
start)
    build
    trap 'stop "$ROOT/.run"' EXIT
    serve 8080 "$ROOT/.run"
    echo "The portal is at http://127.0.0.1:8080/portal/default.aspx (Ctrl+C stops it)"
    wait
    ;;
test)
    build
    dotnet build tests/Tests.csproj -nologo -v q
    RUN=$ROOT/tests/.run
    rm -rf "$RUN"
    export TRAFINSP_DB=$RUN/gateway.db
    export PORTAL_URL=http://127.0.0.1:8181/portal/
    trap 'stop "$RUN"' EXIT
    serve 8181 "$RUN"
    mono "$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3)/tools/net472/xunit.console.exe" \
        tests/bin/Tests.dll -parallel none -xml "$RUN/results.xml" || status=$?
    sed -n 's/.*<assembly .* passed="\([0-9]*\)" failed="\([0-9]*\)".*/\1 passed, \2 failed/p' "$RUN/results.xml"
    exit ${status:-0}
    ;;
*)
    echo "usage: $0 start|test" >&2
    exit 2
    ;;
esac
