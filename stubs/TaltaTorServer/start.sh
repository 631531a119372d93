#!/usr/bin/env bash
# Starts the replacement for the catalogue API and the sign-in service (stubs/TaltaTorServer).
#
#   start.sh [SETTINGS_FOLDER]   make and trust the localhost certificate (once), build, start the
#                                server in the background on https://localhost:$TALTATOR_PORT, wait
#                                until it answers; with SETTINGS_FOLDER (the add-in's
#                                Config.Instance.CadSettingsFolder) also write backend.txt there.
#   start.sh stop                stop the server started for $TALTATOR_PORT (same as stop.sh).
#
# Environment: TALTATOR_PORT (default 5443), TALTATOR_STATE_DIR (certificate, PID, log and issued-token
# files; default /var/tmp/taltator-server), TALTATOR_SETTINGS_DIR (instead of SETTINGS_FOLDER).
# Needs: the .NET 10 SDK, openssl, ca-certificates, ca-certificates-mono (Mono then trusts the
# certificate, for the host name localhost only), curl; root for update-ca-certificates.
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
port="${TALTATOR_PORT:-5443}"
state="${TALTATOR_STATE_DIR:-/var/tmp/taltator-server}"
pidfile="$state/server-$port.pid"
logfile="$state/server-$port.log"
tokenfile="$state/tokens-$port.json"
crt="$state/localhost.crt"
key="$state/localhost.key"
probe="https://localhost:$port/app/cad/v1/featuredbrands/Revit"

running()
{
    [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null
}

stop_server()
{
    if running; then
        local pid
        pid="$(cat "$pidfile")"
        kill "$pid"
        for _ in $(seq 1 50); do
            kill -0 "$pid" 2>/dev/null || break
            sleep 0.2
        done
        kill -0 "$pid" 2>/dev/null && kill -9 "$pid"
        echo "TaltaTorServer on port $port stopped (PID $pid)"
    else
        echo "TaltaTorServer on port $port is not running"
    fi
    rm -f "$pidfile"
}

# 401 (no token) means the server is up and the certificate is trusted.
answers()
{
    [ "$(curl -s -o /dev/null -w '%{http_code}' "$probe" 2>/dev/null)" = "401" ]
}

write_backend()
{
    local folder="${1:-}"
    [ -n "$folder" ] || return 0
    mkdir -p "$folder"
    printf 'https://\nlocalhost:%s\nlocalhost:%s\n' "$port" "$port" > "$folder/backend.txt"
    echo "wrote $folder/backend.txt"
}

if [ "${1:-}" = "stop" ]; then
    stop_server
    exit 0
fi
settings="${1:-${TALTATOR_SETTINGS_DIR:-}}"
mkdir -p "$state"

if [ ! -s "$crt" ] || [ ! -s "$key" ]; then
    openssl req -x509 -newkey rsa:2048 -sha256 -nodes -days 3650 -keyout "$key" -out "$crt" \
        -subj "/CN=localhost" -addext "subjectAltName=DNS:localhost" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" 2>/dev/null
    chmod 600 "$key"
fi
# Named by fingerprint, so a certificate of another state folder stays trusted too.
trusted="/usr/local/share/ca-certificates/taltator-localhost-$(openssl x509 -in "$crt" -noout -fingerprint -sha256 | tr -d ':' | cut -d= -f2 | cut -c1-16).crt"
if ! cmp -s "$crt" "$trusted"; then
    cp "$crt" "$trusted"
    update-ca-certificates > "$state/update-ca-certificates.log" 2>&1
fi

if running && answers; then
    echo "TaltaTorServer already answers on https://localhost:$port (PID $(cat "$pidfile"))"
    write_backend "$settings"
    exit 0
fi
rm -f "$pidfile"

dotnet build "$here/TaltaTorServer.csproj" -c Release --nologo -v quiet > "$state/build.log" 2>&1 \
    || { cat "$state/build.log"; exit 1; }
nohup dotnet "$here/bin/Release/net10.0/TaltaTorServer.dll" --urls "https://localhost:$port" \
    --Kestrel:Certificates:Default:Path="$crt" --Kestrel:Certificates:Default:KeyPath="$key" --TokenFile="$tokenfile" \
    > "$logfile" 2>&1 < /dev/null &
echo $! > "$pidfile"

for _ in $(seq 1 120); do
    if answers; then
        echo "TaltaTorServer answers on https://localhost:$port (PID $(cat "$pidfile"), log $logfile)"
        write_backend "$settings"
        exit 0
    fi
    running || break
    sleep 0.5
done
echo "TaltaTorServer did not start on https://localhost:$port; log $logfile:" >&2
tail -n 30 "$logfile" >&2 || true
stop_server > /dev/null
exit 1
