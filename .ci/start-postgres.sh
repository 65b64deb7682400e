#!/usr/bin/env bash
# Starts a throwaway PostgreSQL server for the tests and the example on 127.0.0.1:55432
# (user postgres, trust authentication). Installs Debian's postgresql when it is missing.
set -euo pipefail
PGPORT="${PGPORT:-55432}"
PGDATA_DIR="${PGDATA_DIR:-/tmp/ceact-pgdata}"
if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
BIN="$(dirname "$(ls /usr/lib/postgresql/*/bin/initdb | sort -V | tail -1)")"
if pg_isready -h 127.0.0.1 -p "$PGPORT" >/dev/null 2>&1; then
    echo "PostgreSQL already running on 127.0.0.1:$PGPORT"
    exit 0
fi
rm -rf "$PGDATA_DIR"
mkdir -p "$PGDATA_DIR"
chown postgres:postgres "$PGDATA_DIR"
su postgres -c "$BIN/initdb -D $PGDATA_DIR -U postgres --auth=trust >/dev/null"
su postgres -c "$BIN/pg_ctl -D $PGDATA_DIR -l $PGDATA_DIR/server.log -o \"-c listen_addresses=127.0.0.1 -p $PGPORT -k /tmp\" -w start >/dev/null"
echo "PostgreSQL running on 127.0.0.1:$PGPORT"
