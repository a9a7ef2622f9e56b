#!/usr/bin/env bash
# Stand-in for a platform's local print component: makes the TLS certificate the 美团 stand-in serves wss:// with on
# 127.0.0.1:28613, and makes Mono trust it (the assistant's WebSocket4Net client accepts no untrusted certificate).
# Nothing here goes into git: a local CA and a server certificate for 127.0.0.1 are written to
# $PRINT_COMPONENTS_CERT_DIR (default ~/.local/share/print-components/); the stand-in reads server.pfx from there
# (or print-components.pfx next to its executable, or --cert <file>). The CA is added to the Mono trust stores
# (legacy and BTLS) of the user who runs this, which must be the user who runs the assistant.
#   stubs/PrintComponents/make-cert.sh
set -euo pipefail
dir="${PRINT_COMPONENTS_CERT_DIR:-$HOME/.local/share/print-components}"
mkdir -p "$dir"
chmod 700 "$dir"
cd "$dir"

if [ ! -s ca.crt ] || [ ! -s ca.key ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt \
    -subj "/CN=Print components local CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  rm -f server.pfx
fi
if [ ! -s server.pfx ] || ! openssl x509 -in server.crt -noout -checkend 86400 >/dev/null 2>&1; then
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=127.0.0.1" 2>/dev/null
  # Mono's BTLS checks the host "127.0.0.1" against DNS names only, so the address is a DNS name as well.
  printf '%s\n' "basicConstraints=CA:FALSE" "keyUsage=critical,digitalSignature,keyEncipherment" \
    "extendedKeyUsage=serverAuth" "subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost" > server.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 825 -sha256 \
    -extfile server.ext -out server.crt 2>/dev/null
  # Mono cannot import OpenSSL 3's default PKCS#12 algorithms: SHA1/3DES, with an empty password.
  openssl pkcs12 -export -in server.crt -inkey server.key -certfile ca.crt -out server.pfx -passout pass: \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  rm -f server.csr server.ext ca.srl
fi
chmod 600 ca.key server.key server.pfx

cert-sync --quiet --user ca.crt
echo "certificate: $dir/server.pfx (CA $dir/ca.crt trusted by Mono for $(id -un))"
