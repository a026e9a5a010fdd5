#!/bin/bash
# Starts the site on 127.0.0.1:8080: MariaDB (loads db/schema.sql and the accounting stand-in stubs/AccDB.sql),
# then fastcgi-mono-server4 behind nginx, and prints the address to open. test.sh installs and builds first.
set -e
cd "$(dirname "$0")"
service mariadb start >/dev/null
mariadb < db/schema.sql
mariadb < stubs/AccDB.sql
pkill -f fastcgi-mono-server4 || true
pkill -f exch-nginx.conf || true
sleep 1
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9000 > /tmp/exch-fastcgi.log 2>&1 &
cat > /tmp/exch-nginx.conf <<EOF
pid /tmp/exch-nginx.pid;
error_log /tmp/exch-nginx.log;
events {}
http {
  server {
    listen 127.0.0.1:8080;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $PWD\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
EOF
nginx -c /tmp/exch-nginx.conf
for i in $(seq 90); do curl -sf -o /dev/null http://127.0.0.1:8080/stubs/Login.aspx && break; sleep 1; done
echo "Open http://127.0.0.1:8080/stubs/Login.aspx"
