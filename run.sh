#!/bin/bash
# ./run.sh start : builds the portal and serves it at http://127.0.0.1:8080/portal/default.aspx
#                  with the gateway stand-in's database web/App_Data/gateway.db.
# ./run.sh test  : builds everything, serves the portal on 127.0.0.1:8181 (at /portal and at the
#                  site root) with a fresh gateway database, runs all tests and stops the portal.
set -e
cd "$(dirname "$0")"
ROOT=$PWD

build() {
    dotnet build TIPortal.csproj -nologo -v q
}

# serve PORT RUNDIR [APPS]: fastcgi-mono-server4 behind nginx, both on 127.0.0.1; APPS adds
# more virtual directories of the web root (",/:$ROOT/web" also serves it at the site root).
serve() {
    local port=$1 run=$2 apps=$3 fcgi=$(($1 + 1000))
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
    # Mono's Uri.TryCreate(..., UriKind.RelativeOrAbsolute) takes "/path" for an absolute file:// URI
    # unless this is set; with it, Logoff.aspx accepts "/portal/..." and "~/..." Redirect targets.
    MONO_URI_DOTNETRELATIVEORABSOLUTE=true fastcgi-mono-server4 /applications=/portal:$ROOT/web$apps /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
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

# databases RUNDIR: the external databases of the gateway stand-in, MariaDB on 127.0.0.1:3406
# and PostgreSQL on 127.0.0.1:5433, each with the external schema in the database "gateway".
databases() {
    local run=$1 pgbin
    pgbin=$(ls -d /usr/lib/postgresql/*/bin | tail -1)
    mkdir -p "$run/mariadb"
    mariadb-install-db --no-defaults --datadir="$run/mariadb/data" --user=root > "$run/mariadb.log" 2>&1
    mariadbd --no-defaults --datadir="$run/mariadb/data" --socket="$run/mariadb/sock" --port=3406 \
        --bind-address=127.0.0.1 --user=root --pid-file="$run/mariadb/pid" >> "$run/mariadb.log" 2>&1 &
    PGDATA_DIR=$(mktemp -d /tmp/tiportal-pg.XXXXXX)
    chown postgres "$PGDATA_DIR"
    echo "$PGDATA_DIR" > "$run/pgdata"
    runuser -u postgres -- "$pgbin/initdb" -D "$PGDATA_DIR/data" --auth=trust -U postgres > "$run/postgresql.log" 2>&1
    runuser -u postgres -- "$pgbin/pg_ctl" -D "$PGDATA_DIR/data" -l "$PGDATA_DIR/server.log" -w \
        -o "-p 5433 -k $PGDATA_DIR -c listen_addresses=127.0.0.1" start >> "$run/postgresql.log" 2>&1
    for i in $(seq 1 60); do
        mariadb-admin --no-defaults --socket="$run/mariadb/sock" ping > /dev/null 2>&1 && break
        sleep 1
    done
    mariadb --no-defaults --socket="$run/mariadb/sock" -e "create database gateway;
        create user portal@'127.0.0.1' identified by 'portal'; grant all on gateway.* to portal@'127.0.0.1';"
    mariadb --no-defaults --socket="$run/mariadb/sock" gateway < stubs/TrafInsp/external-mysql.sql
    psql -q -h 127.0.0.1 -p 5433 -U postgres -c "create database gateway"
    psql -q -h 127.0.0.1 -p 5433 -U postgres -d gateway -f stubs/TrafInsp/external-postgresql.sql
}

stop() {
    local run=$1
    kill "$(cat "$run/nginx.pid.bg")" "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    if [ -f "$run/pgdata" ]; then
        kill "$(cat "$run/mariadb/pid")" 2>/dev/null || true
        runuser -u postgres -- "$(ls -d /usr/lib/postgresql/*/bin | tail -1)/pg_ctl" -D "$(cat "$run/pgdata")/data" stop -m fast > /dev/null 2>&1 || true
        rm -rf "$(cat "$run/pgdata")"
    fi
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
    mkdir -p "$RUN"
    databases "$RUN"
    export MARIADB_CONNECTION="Server=127.0.0.1;Port=3406;Database=gateway;User ID=portal;Password=portal"
    export POSTGRESQL_CONNECTION="Host=127.0.0.1;Port=5433;Database=gateway;Username=postgres"
    serve 8181 "$RUN" ",/:$ROOT/web"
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
