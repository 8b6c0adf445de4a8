#!/bin/bash
# Starts the site: builds the program into site/bin, then runs fastcgi-mono-server4 and nginx on
# 127.0.0.1 and prints the address. `bash start.sh stop` stops both by the process ids it wrote.
# PORT (default 8080) and FASTCGI_PORT (default 9000) choose the ports, RUN (default run/) the
# folder for logs and process ids.
set -eu
cd "$(dirname "$0")"
ROOT=$PWD; RUN=${RUN:-$ROOT/run}; SITE=$ROOT/site
PORT=${PORT:-8080}; FASTCGI_PORT=${FASTCGI_PORT:-9000}
stop() {
  for p in nginx fastcgi; do
    if [ -f "$RUN/$p.pid" ]; then kill "$(cat "$RUN/$p.pid")" 2>/dev/null || true; rm -f "$RUN/$p.pid"; fi
  done
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop
mkdir -p "$RUN"
dotnet build src/Norvano.VW.RT.Web.csproj -nologo -v q -o "$SITE/bin" > "$RUN/build.log" || { cat "$RUN/build.log"; exit 1; }
for p in stubs/PlugIns/*/*.csproj; do dotnet build "$p" -nologo -v q -o "$SITE/bin" >> "$RUN/build.log" || { cat "$RUN/build.log"; exit 1; }; done
sed -e "s#RUN#$RUN#g" -e "s#SITE#$SITE#g" -e "s#FASTCGI_PORT#$FASTCGI_PORT#g" -e "s#PORT#$PORT#g" > "$RUN/nginx.conf" <<'CONF'
worker_processes 1;
daemon off;
pid RUN/nginx.pid.master;
error_log RUN/error.log;
events {}
http {
  access_log off;
  client_body_temp_path RUN; fastcgi_temp_path RUN; proxy_temp_path RUN;
  uwsgi_temp_path RUN; scgi_temp_path RUN;
  server {
    listen 127.0.0.1:PORT;
    root SITE;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:FASTCGI_PORT;
    }
  }
}
CONF
(cd "$SITE" && MONO_IOMAP=all exec fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$RUN/fastcgi.log" 2>&1) &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf" > "$RUN/nginx.log" 2>&1 &
echo $! > "$RUN/nginx.pid"
for i in $(seq 1 60); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/ilrt/rt.ashx" || true)
  [ "$code" != 000 ] && [ "$code" != 502 ] && break
  sleep 1
done
echo "http://127.0.0.1:$PORT/ilrt/rt.ashx"
