#!/usr/bin/env bash
# Builds the component, lays out the site in run/site (the .asmx, Web.config, bin/) and starts the
# web service on 127.0.0.1 (nginx-light in front of mono-fastcgi-server4) with an SMTP server
# (python3-aiosmtpd) that keeps each mail as a file in run/mail/new. Runs until stopped (Ctrl-C).
set -euo pipefail
cd "$(dirname "$0")"
HTTP_PORT=${HTTP_PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
SMTP_PORT=${SMTP_PORT:-2525}
RUN=$PWD/run
SITE=$RUN/site

rm -rf "$SITE"
mkdir -p "$SITE/bin" "$RUN/mail/tmp" "$RUN/mail/new" "$RUN/mail/cur" "$RUN/nginx"
dotnet build src -c Release -o "$SITE/bin" >"$RUN/build.log" || { cat "$RUN/build.log"; exit 1; }
cp src/SystemNotificationWebService.asmx src/Web.config "$SITE/"
sed -i "s/port=\"[0-9]*\"/port=\"$SMTP_PORT\"/" "$SITE/bin/BrariVan.Core.SystemNotification.Configuration.xml"

cat >"$RUN/nginx/nginx.conf" <<NGINX
daemon off;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events {}
http {
  access_log $RUN/nginx/access.log;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy;
  server {
    listen 127.0.0.1:$HTTP_PORT;
    root $SITE;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
    }
  }
}
NGINX

trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit 130' INT TERM
/usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$RUN/mail" &
fastcgi-mono-server4 "/applications=/:$SITE" "/socket=tcp:127.0.0.1:$FASTCGI_PORT" >"$RUN/fastcgi.log" 2>&1 &
nginx -c "$RUN/nginx/nginx.conf" -p "$RUN/nginx" &
echo "Web service: http://127.0.0.1:$HTTP_PORT/SystemNotificationWebService.asmx (description: ?wsdl)"
echo "SMTP server: 127.0.0.1:$SMTP_PORT, each mail a file in $RUN/mail/new"
wait
