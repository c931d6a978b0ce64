#!/bin/bash
# Starts the server stand-in on 127.0.0.1:4443 and then the program (under Xvfb when there is no display).
# First run: makes the server's certificate, the trust store and the registry values the start needs.
set -e
cd "$(dirname "$0")"
state=${UBIQUITY_STATE:-$HOME/.ubiquity-stub}
mkdir -p "$state/truststore"
if [ ! -f "$state/server.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$state/server.key" -out "$state/server.crt" -days 365 \
    -subj "/CN=127.0.0.1" -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" 2>/dev/null
  openssl pkcs12 -export -out "$state/server.pfx" -inkey "$state/server.key" -in "$state/server.crt" -passout pass: \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  (printf '#UbiquityTrustStore\n'; cat "$state/server.crt") > "$state/truststore/Security.conf"
fi
mono stubs/server/bin/Debug/net48/UbiquityServerStub.exe --setup "$state" "$state/truststore" 127.0.0.1 4443
# commands for the server stand-in: echo "rename Kitchen" >> "$state/commands" (see README)
touch "$state/commands"
mono stubs/server/bin/Debug/net48/UbiquityServerStub.exe 4443 "$state/server.pfx" "$state/server" < <(tail -n0 -f "$state/commands") &
server=$!
trap 'kill $server 2>/dev/null; pkill -P $$ tail' EXIT
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then
  mono UbiquityRuntimeCE/bin/Debug/net48/UbiquityRuntimeCE.exe "$@"
else
  xvfb-run -a mono UbiquityRuntimeCE/bin/Debug/net48/UbiquityRuntimeCE.exe "$@"
fi
