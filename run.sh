#!/bin/bash
# Starts the eyewear store on http://127.0.0.1:$PORT/ (8080 unless set), with the mail server's stand-in.
# Stays in the foreground; Ctrl-C stops everything it started.
set -e
cd "$(dirname "$0")"
ROOT=$PWD/src/Eyewear_Store_System
RUN=$PWD/run
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
mkdir -p "$RUN/tmp"
dotnet build "$ROOT" -nologo -v q
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit 1' INT TERM
python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > "$RUN/mail.log" 2>/dev/null &
fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $ROOT;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param HTTP_HOST \$host:\$server_port;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$RUN/nginx.conf" -p "$RUN" 2>>"$RUN/nginx-error.log" &
echo "Serving http://127.0.0.1:$PORT/ (mail log: $RUN/mail.log)"
wait
