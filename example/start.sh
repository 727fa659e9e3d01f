#!/usr/bin/env bash
# Builds the web part and serves the example page on http://127.0.0.1:$PORT/ (default 8090):
# nginx in front of fastcgi-mono-server4, with the Graph stand-in on $GRAPH_PORT (default 8091,
# as in web.config). SITE and GRAPH_DATA may point at another site and data file. Ctrl-C ends all.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
site=${SITE:-$root/example} port=${PORT:-8090} graph=${GRAPH_PORT:-8091} fcgi=${FCGI_PORT:-8092}
data=${GRAPH_DATA:-$site/App_Data/graph.xml}
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
dotnet build "$root/src" -nologo -v q -o "$site/bin" >/dev/null
dotnet build "$root/stubs/Graph" -nologo -v q -o "$run/graph" >/dev/null
mono "$run/graph/GraphStandIn.exe" "$graph" "$data" &
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi &
cat > "$run/nginx.conf" <<CONF
daemon off; pid $run/nginx.pid; error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body; fastcgi_temp_path $run/fastcgi; proxy_temp_path $run/proxy; uwsgi_temp_path $run/uwsgi; scgi_temp_path $run/scgi;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location /_layouts/15/images/AEXCalendarEnterpriseWebpart/ { alias $root/src/Images/AEXCalendarEnterpriseWebpart/; }
    location / {
      index Default.aspx;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$fcgi;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" &
echo "Serving http://127.0.0.1:$port/"
wait
