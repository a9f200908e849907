#!/usr/bin/env bash
# Makes a self-signed certificate for localhost for the SMTP stand-in and adds it to the system's
# trusted certificates, so that the mail code's SSL connect accepts it. Run as root; safe to run
# again (an existing certificate is kept).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p certs
if [ ! -f certs/localhost.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost" -keyout certs/localhost.key -out certs/localhost.crt 2>/dev/null
fi
cp certs/localhost.crt /usr/local/share/ca-certificates/lanlelia-smtp-stub.crt
update-ca-certificates >/dev/null 2>&1
