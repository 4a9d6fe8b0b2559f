#!/usr/bin/env bash
# Starts the Kafaala System on http://127.0.0.1:8080/: installs what it needs, builds bin/, starts the database
# and its stand-in (db/setup.sh), the mail sink (mails in /tmp/kafaala-mail.log), fastcgi-mono-server4 and nginx.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light >/dev/null
fi
dotnet build -nologo -v q KafaalaSystem.csproj
bash db/setup.sh
(echo > /dev/tcp/127.0.0.1/25) 2>/dev/null ||
    nohup /usr/bin/python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:25 >/tmp/kafaala-mail.log 2>&1 &
(echo > /dev/tcp/127.0.0.1/9000) 2>/dev/null ||
    nohup fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9000 >/tmp/kafaala-fastcgi.log 2>&1 &
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/9000) 2>/dev/null && break; sleep 0.2; done
[ -s /tmp/kafaala-nginx.pid ] && kill -0 "$(cat /tmp/kafaala-nginx.pid)" 2>/dev/null || nginx -p "$PWD" -c host/nginx.conf
echo "Kafaala System: http://127.0.0.1:8080/DepositStatement.aspx and http://127.0.0.1:8080/api/account"
