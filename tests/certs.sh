#!/usr/bin/env bash
# Makes throwaway test certificates in the folder DIR and installs them into the Mono certificate store of
# $XDG_CONFIG_HOME (~/.config when unset): a root CA (Trust), user256 and user384 (class 3, with their keys in My,
# their public certificates in AddressBook), nopolicy (no policies or key usage, likewise), nokey (no keyEncipherment,
# in My without its key), and revoked (likewise) from a second CA whose CRL (Trust) lists it.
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

# user NAME DIGEST EXTENSIONS [CA]: a certificate issued by CA (ca when not given), subject C=IN, O=Personal,
# OU=Class 3, CN=NAME
user() {
    newkey "$1.key"
    printf '%b\n' "$3" > "$1.ext"
    openssl req -new -key "$1.key" -subj "/C=IN/O=Personal/OU=Class 3/CN=Test $1" -out "$1.csr"
    openssl x509 -req -in "$1.csr" -CA "${4:-ca}.cer" -CAkey "${4:-ca}.key" -"$2" -days 3650 \
        -set_serial "0x1$(openssl rand -hex 8)" -extfile "$1.ext" -outform DER -out "$1.cer"
}

for ca in ca revokingca; do
    openssl genrsa -out $ca.key 2048 2>/dev/null
    openssl req -x509 -key $ca.key -sha256 -days 3650 -subj "/C=IN/O=Personal/CN=Test $ca" \
        -addext "basicConstraints = critical, CA:TRUE" -addext "keyUsage = critical, keyCertSign, cRLSign" -out $ca.cer
    certmgr -add -c Trust $ca.cer > /dev/null
done
usage="keyUsage = critical, digitalSignature, nonRepudiation, keyEncipherment, dataEncipherment"
policy="certificatePolicies = 2.16.356.100.2.3"
user user256 sha256 "$usage\n$policy"
user user384 sha384 "$policy\n$usage"
user nopolicy sha256 "basicConstraints = CA:FALSE"
user nokey sha256 "keyUsage = critical, digitalSignature, nonRepudiation\n$policy"
user revoked sha256 "$usage\n$policy" revokingca

# the CRL of the second CA, listing revoked
printf '[ca]\ndefault_ca = revokingca\n[revokingca]\ndatabase = index.txt\ndefault_md = sha256\ndefault_crl_days = 3650
crl_extensions = crlext\n[crlext]\nauthorityKeyIdentifier = keyid:always\n' > ca.cnf
: > index.txt
openssl x509 -inform DER -in revoked.cer -out revoked.pem
openssl ca -config ca.cnf -cert revokingca.cer -keyfile revokingca.key -revoke revoked.pem 2>/dev/null
openssl ca -config ca.cnf -cert revokingca.cer -keyfile revokingca.key -gencrl 2>/dev/null | openssl crl -outform DER -out revokingca.crl
certmgr -add -crl Trust revokingca.crl > /dev/null

for u in user256 user384 nopolicy revoked; do
    openssl x509 -inform DER -in "$u.cer" -out "$u.pem"
    openssl pkcs12 -export -in "$u.pem" -inkey "$u.key" -out "$u.pfx" -passout pass: \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
    certmgr -add -c -p "" My "$u.pfx" > /dev/null
    certmgr -add -c AddressBook "$u.cer" > /dev/null
    echo "$u serial: $(openssl x509 -inform DER -in "$u.cer" -noout -serial | cut -d= -f2)"
done
certmgr -add -c My nokey.cer > /dev/null
