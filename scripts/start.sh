#!/usr/bin/env bash
# Builds the program, prepares its databases and serves it: fastcgi-mono-server4 (the ASP.NET host) behind nginx on
# 127.0.0.1:${PORT:-8080}, and the outside servers' stand-in (stubs/OutsideServers) on the port src/Web.config gives them.
# Stop with: bash scripts/start.sh stop
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD; run=$root/.run; port=${PORT:-8080}; fcgi=${FCGI_PORT:-9090}
stop() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  [ -f "$run/mono.pid" ] && kill "$(cat "$run/mono.pid")" 2>/dev/null || true
  [ -f "$run/outside.pid" ] && kill "$(cat "$run/outside.pid")" 2>/dev/null || true
  rm -f "$run"/*.pid
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop
dotnet build src/ConsultaAlunos.csproj -nologo -v q
dotnet build stubs/OutsideServers/OutsideServers.csproj -nologo -v q
bash scripts/db.sh
mkdir -p "$run"
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" src/Web.config; }
outside=$(setting Ligacoes.Alunos | sed -n 's#.*:\([0-9]*\)/*$#\1#p')
if (exec 3<>/dev/tcp/127.0.0.1/$outside) 2>/dev/null; then echo "port $outside (outside servers) is in use" >&2; stop; exit 1; fi
nohup mono stubs/OutsideServers/bin/Debug/net48/OutsideServers.exe "$outside" "$(setting ReCaptcha.SecretKey)" > "$run/outside.log" 2>&1 &
echo $! > "$run/outside.pid"
for _ in $(seq 20); do (exec 3<>/dev/tcp/127.0.0.1/$outside) 2>/dev/null && break; sleep 0.5; done
if ! kill -0 "$(cat "$run/outside.pid")" 2>/dev/null; then cat "$run/outside.log" >&2; stop; exit 1; fi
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
