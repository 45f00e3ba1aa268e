#!/usr/bin/env bash
# Stand-in for the NexusDB server: a PostgreSQL cluster of its own on 127.0.0.1 (port NEXUSDB_PGPORT, default
# 16000, NexusDB's port), with the database NEXUSDB_PGDATABASE (default nexusdb) owned by the role rag (trust
# login, local only). Installs PostgreSQL with apt-get if it is missing and loads 005_ValrarixApi/Database/*.sql:
# <Name>.sql (an optional "NN_" prefix is dropped) goes into the schema <name>, i.e. NexusDB database <Name>;
# a file is loaded again (its schema made afresh) only when it changed. Also makes the folders that
# stubs/racsys/*.ini name under [VariousPaths]. Safe to run again; quick when the server runs.
set -euo pipefail

PORT=${NEXUSDB_PGPORT:-16000}
DB=${NEXUSDB_PGDATABASE:-nexusdb}
DATA=${NEXUSDB_PGDATA:-/var/tmp/nexusdb-pg}
ROOT=$(cd "$(dirname "$0")/../.." && pwd)
export PGOPTIONS="-c client_min_messages=warning"

bindir() { ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1; }
if [ -z "$(bindir)" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql > /dev/null
fi
BIN=$(bindir)

as_owner() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
sql() { "$BIN/psql" -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PORT" "$@"; }

if ! "$BIN/pg_isready" -q -h 127.0.0.1 -p "$PORT"; then
    if [ ! -s "$DATA/PG_VERSION" ]; then
        mkdir -p "$DATA"
        [ "$(id -u)" = 0 ] && chown postgres: "$DATA"
        as_owner "$BIN/initdb" -D "$DATA" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 > /dev/null
    fi
    as_owner "$BIN/pg_ctl" -D "$DATA" -l "$DATA/server.log" -w -o "-c listen_addresses=127.0.0.1 -p $PORT -k $DATA" start > /dev/null
    STARTED=1
fi

if [ -z "$(sql -U postgres -d postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'rag'")" ]; then
    sql -U postgres -d postgres -c "CREATE ROLE rag LOGIN"
fi
if [ -z "$(sql -U postgres -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$DB'")" ]; then
    sql -U postgres -d postgres -c "CREATE DATABASE \"$DB\" OWNER rag"
fi
sql -U rag -d "$DB" -c "CREATE TABLE IF NOT EXISTS public.nexus_loaded (file text PRIMARY KEY, md5 text NOT NULL)"

# memory databases of processes that are gone (a server start ends them all)
if [ -n "${STARTED:-}" ]; then
    sql -U rag -d "$DB" -tAc "SELECT 'DROP SCHEMA \"' || nspname || '\" CASCADE;' FROM pg_namespace WHERE nspname LIKE 'mem\_%'" \
        | sql -U rag -d "$DB"
fi

for f in "$ROOT"/005_ValrarixApi/Database/*.sql; do
    [ -e "$f" ] || continue
    file=$(basename "$f")
    name=${file%.sql}; name=${name#[0-9]*_}; schema=${name,,}
    md5=$(md5sum "$f" | cut -d' ' -f1)
    if [ "$(sql -U rag -d "$DB" -tAc "SELECT md5 FROM public.nexus_loaded WHERE file = '$file'")" != "$md5" ]; then
        { echo "DROP SCHEMA IF EXISTS \"$schema\" CASCADE; CREATE SCHEMA \"$schema\"; SET search_path TO \"$schema\";"
          cat "$f"
          echo ";"
          echo "INSERT INTO public.nexus_loaded VALUES ('$file', '$md5') ON CONFLICT (file) DO UPDATE SET md5 = EXCLUDED.md5;"
        } | sql -U rag -d "$DB" -1
        echo "loaded $file into schema $schema"
    fi
done

# the RacSys folders the INI files name (documents, OLE)
sed -n 's/^\(Documents\|OLE\)=//p' "$ROOT"/stubs/racsys/*.ini | tr -d '\r' | xargs -r mkdir -p
# the RacSys settings folder that the back end's appsettings.json names (RacSys:Racsys.Path)
mkdir -p /var/tmp/racsys
cp -p "$ROOT"/stubs/racsys/*.ini "$ROOT"/stubs/racsys/gswin32c.exe /var/tmp/racsys/
