#!/bin/bash
# Builds and starts the site: the SQL Server stand-in on its sample database, a mail server,
# the Mono FastCGI server and nginx, all on 127.0.0.1. Stops them all when stopped.
# Settings (environment): PORT (8080), SQL_PORT (1433), SMTP_PORT (2525), FCGI_PORT (9000),
# SITE_DIR (the checkout's src/), RUN_DIR (where data, mail and logs go), NO_BUILD=1 to skip the build.
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
PORT="${PORT:-8080}"; SQL_PORT="${SQL_PORT:-1433}"; SMTP_PORT="${SMTP_PORT:-2525}"; FCGI_PORT="${FCGI_PORT:-9000}"
SITE_DIR="${SITE_DIR:-$ROOT/src}"
RUN_DIR="${RUN_DIR:-$ROOT/.run}"
SQL_USER="${SQL_USER:-sa}"; SQL_PASSWORD="${SQL_PASSWORD:-Sample#2026}"
export MONO_IOMAP=all
mkdir -p "$RUN_DIR/data" "$RUN_DIR/mail/tmp" "$RUN_DIR/mail/new" "$RUN_DIR/mail/cur" "$RUN_DIR/nginx"
[ "$NO_BUILD" = 1 ] || dotnet build "$ROOT/SQLCMS.sln" -v q -nologo

PIDS=()
stop() { trap - EXIT INT TERM; for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done; wait 2>/dev/null; exit 0; }
trap stop EXIT INT TERM

# The sample database is made on the first start only, so that an installed site keeps its data.
SAMPLE=("sample=$ROOT/stubs/SqlServer/sample.sql")
[ -f "$RUN_DIR/data/sample.db" ] && SAMPLE=()
SQL_DLL="$(ls "$ROOT"/stubs/SqlServer/bin/SqlServer.dll "$ROOT"/stubs/SqlServer/bin/*/*/SqlServer.dll 2>/dev/null | head -1)"
dotnet "$SQL_DLL" --port "$SQL_PORT" --data "$RUN_DIR/data" \
  --user "$SQL_USER" --password "$SQL_PASSWORD" "${SAMPLE[@]}" > "$RUN_DIR/sqlserver.log" 2>&1 &
PIDS+=($!)
/usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$RUN_DIR/mail" > "$RUN_DIR/smtp.log" 2>&1 &
PIDS+=($!)
fastcgi-mono-server4 --applications=/:"$SITE_DIR" --socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN_DIR/fastcgi.log" 2>&1 &
PIDS+=($!)

cat > "$RUN_DIR/nginx/nginx.conf" <<CONF
daemon off;
pid $RUN_DIR/nginx/nginx.pid;
error_log $RUN_DIR/nginx/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_max_body_size 20m; client_body_buffer_size 20m;
  client_body_temp_path $RUN_DIR/nginx/body; fastcgi_temp_path $RUN_DIR/nginx/fastcgi;
  proxy_temp_path $RUN_DIR/nginx/proxy; uwsgi_temp_path $RUN_DIR/nginx/uwsgi; scgi_temp_path $RUN_DIR/nginx/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE_DIR;
    rewrite ^/CSS/(.*)\$ /css/\$1;
    rewrite ^/Img/(.*)\$ /img/\$1;
    location / {
      index default.aspx;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      fastcgi_buffering off;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$RUN_DIR/nginx/nginx.conf" &
PIDS+=($!)

for i in $(seq 1 100); do
  grep -q listening "$RUN_DIR/sqlserver.log" 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/$SMTP_PORT) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/$FCGI_PORT) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break
  sleep 0.2
done
echo "SQLCMS is at http://127.0.0.1:$PORT/ (SQL Server stand-in on port $SQL_PORT, mail on port $SMTP_PORT, mail kept in $RUN_DIR/mail)"
wait
