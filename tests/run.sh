#!/usr/bin/env bash
# The one test command: makes throwaway certificates, installs them into a throwaway Mono store in a temp folder
# (never the user's own store) and runs the tests under Xvfb. Arguments go on to dotnet test.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
export XDG_CONFIG_HOME=$tmp/config
bash "$here/certs.sh" "$tmp/certs"
export BRIDEDEX_CERTS=$tmp/certs
xvfb-run -a dotnet test "$here/brideDex.Tests.csproj" "$@"
