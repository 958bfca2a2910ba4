#!/bin/bash
# Serves the blog on http://127.0.0.1:8080/: fastcgi-mono-server4 on the web root src/
# (port 9000) behind nginx. Stop it with Ctrl-C.
cd "$(dirname "$0")"
run=/tmp/mvcliteblog
mkdir -p $run
cat > $run/nginx.conf <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_NAME \$uri;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $PWD/src\$uri;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
nginx -c $run/nginx.conf
trap 'nginx -c $run/nginx.conf -s stop' EXIT
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9000 /printlog=True
