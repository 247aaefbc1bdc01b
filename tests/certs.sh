#!/usr/bin/env bash
# Makes throwaway test certificates in the folder DIR and installs them into the Mono certificate store of
# $XDG_CONFIG_HOME (~/.config when unset): a root CA (Trust), user256 and user384 (class 3, with their keys in My,
# their public certificates in AddressBook) and nokey (no keyEncipherment, in My without its key).
# Usage: bash tests/certs.sh DIR
set -euo pipefail
dir=$1
mkdir -p "$dir"
cd "$dir"

# a 2048-bit RSA key whose private numbers all have their full length: Mono loses the others (../shared/mono-notes.md)
newkey() {
    until openssl genrsa -traditional -out "$1" 2048 2>/dev/null &&
        openssl asn1parse -in "$1" | awk -F: '/INTEGER/ { v = $NF; sub(/^(00)+/, "", v); n++
            if ((n == 4 && length(v) != 512) || (n > 4 && length(v) != 256)) bad = 1 } END { exit bad }'
    do :; done
}

# user NAME DIGEST KEYUSAGE: a certificate issued by the CA, subject C=IN, O=Personal, OU=Class 3, CN=NAME
user() {
    newkey "$1.key"
    printf 'keyUsage = critical, %s\ncertificatePolicies = 2.16.356.100.2.3\n' "$3" > "$1.ext"
    openssl req -new -key "$1.key" -subj "/C=IN/O=Personal/OU=Class 3/CN=Test $1" -out "$1.csr"
    openssl x509 -req -in "$1.csr" -CA ca.cer -CAkey ca.key -"$2" -days 3650 \
        -set_serial "0x1$(openssl rand -hex 8)" -extfile "$1.ext" -outform DER -out "$1.cer"
}

openssl genrsa -out ca.key 2048 2>/dev/null
openssl req -x509 -key ca.key -sha256 -days 3650 -subj "/C=IN/O=Personal/CN=Test CA" \
    -addext "basicConstraints = critical, CA:TRUE" -addext "keyUsage = critical, keyCertSign, cRLSign" -out ca.cer
user user256 sha256 "digitalSignature, nonRepudiation, keyEncipherment, dataEncipherment"
user user384 sha384 "digitalSignature, nonRepudiation, keyEncipherment, dataEncipherment"
user nokey sha256 "digitalSignature, nonRepudiation"

certmgr -add -c Trust ca.cer > /dev/null
for u in user256 user384; do
    openssl x509 -inform DER -in "$u.cer" -out "$u.pem"
    openssl pkcs12 -export -in "$u.pem" -inkey "$u.key" -out "$u.pfx" -passout pass: \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
    certmgr -add -c -p "" My "$u.pfx" > /dev/null
    certmgr -add -c AddressBook "$u.cer" > /dev/null
    echo "$u serial: $(openssl x509 -inform DER -in "$u.cer" -noout -serial | cut -d= -f2)"
done
certmgr -add -c My nokey.cer > /dev/null
