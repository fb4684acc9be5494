#!/usr/bin/env bash
# Stand-in platform server: makes its self-signed certificate for "localhost" (only when absent)
# in certs/ beside this script, and adds it to the machine's trust store so that .NET trusts it.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/certs"
crt="$dir/localhost.crt"
key="$dir/localhost.key"
# One trusted file per checkout, so that several checkouts on a machine keep their own.
trusted=/usr/local/share/ca-certificates/norsalor-standin-$(printf %s "$dir" | md5sum | cut -c1-8).crt

if [ ! -f "$crt" ] || [ ! -f "$key" ]; then
    mkdir -p "$dir"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
        -keyout "$key" -out "$crt" \
        -addext "subjectAltName=DNS:localhost" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" 2>/dev/null
fi

if ! cmp -s "$crt" "$trusted"; then
    cp "$crt" "$trusted"
    update-ca-certificates >/dev/null
fi
