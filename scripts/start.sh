#!/usr/bin/env bash
# Builds the program, prepares its databases and serves it: fastcgi-mono-server4 (the ASP.NET host) behind nginx on
# 127.0.0.1:${PORT:-8080}. Stop with: bash scripts/start.sh stop
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD; run=$root/.run; port=${PORT:-8080}; fcgi=${FCGI_PORT:-9090}
stop() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  [ -f "$run/mono.pid" ] && kill "$(cat "$run/mono.pid")" 2>/dev/null || true
  rm -f "$run"/*.pid
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop
dotnet build src/ConsultaAlunos.csproj -nologo -v q
bash scripts/db.sh
mkdir -p "$run"
export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$fcgi /printlog=false > "$run/mono.log" 2>&1 &
echo $! > "$run/mono.pid"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run; fastcgi_temp_path $run; proxy_temp_path $run; uwsgi_temp_path $run; scgi_temp_path $run;
  server {
    listen 127.0.0.1:$port;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $root/src\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/$fcgi) 2>/dev/null && break; sleep 1; done
nginx -c "$run/nginx.conf"
echo "serving on http://127.0.0.1:$port"
