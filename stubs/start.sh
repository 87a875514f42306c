#!/usr/bin/env bash
# Starts what the tests and the example need, idempotently (safe to run again; it then only
# reloads db/): PostgreSQL 15 with db/*.sql loaded, the SQL Server stand-in (stubs/SqlServer),
# and, in the marked sections below, the other stand-ins.
#
# Settings (environment variables, with their defaults):
#   PORTAL_SQL_PORT       14333   port of the SQL Server stand-in on 127.0.0.1
#   PORTAL_PG_CONNECTION  Host=127.0.0.1;Port=5432;Database=portal;Username=postgres;Password=postgres
#   PORTAL_LOG_DIR        /tmp/portal-standins   logs of the started services
# Clients connect with: Server=127.0.0.1,14333;Database=portal;User Id=portal;Password=portal;Encrypt=False;TrustServerCertificate=True
set -euo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
LOG_DIR="${PORTAL_LOG_DIR:-/tmp/portal-standins}"
SQL_PORT="${PORTAL_SQL_PORT:-14333}"
# The database named in PORTAL_PG_CONNECTION (default portal).
PG_DB="$(sed -n 's/.*Database=\([^;]*\).*/\1/p' <<< "${PORTAL_PG_CONNECTION:-}")"
PG_DB="${PG_DB:-portal}"
PG_VERSION=15
mkdir -p "$LOG_DIR"

log() { echo "start.sh: $*"; }

# True when something answers on 127.0.0.1:$1.
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# Waits up to $2 seconds for 127.0.0.1:$1 to answer.
wait_port() {
    for _ in $(seq 1 "$2"); do port_open "$1" && return 0; sleep 1; done
    log "nothing answers on port $1 after $2 s"; return 1
}

# ---- PostgreSQL 15 (Debian's package), database "portal", db/*.sql ----
if [ ! -x "/usr/lib/postgresql/$PG_VERSION/bin/postgres" ]; then
    log "installing postgresql"
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "postgresql-$PG_VERSION" >/dev/null
fi
if ! pg_lsclusters -h | grep -q "^$PG_VERSION main"; then
    pg_createcluster "$PG_VERSION" main >/dev/null
fi
if ! pg_lsclusters -h | grep -q "^$PG_VERSION main .* online"; then
    log "starting PostgreSQL $PG_VERSION"
    # A stopped postmaster that nobody reaped (a zombie) still holds the socket lock file: drop such locks.
    for lock in /var/run/postgresql/.s.PGSQL.*.lock; do
        [ -e "$lock" ] || continue
        pid="$(head -1 "$lock")"
        [ -r "/proc/$pid/stat" ] && [ "$(awk '{print $3}' "/proc/$pid/stat")" != Z ] || rm -f "$lock"
    done
    pg_ctlcluster "$PG_VERSION" main start
fi
for _ in $(seq 1 30); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 1; done
pg_isready -q -h 127.0.0.1 -p 5432 || { log "PostgreSQL does not answer"; exit 1; }

as_postgres() { runuser -u postgres -- "$@"; }
# Password login on 127.0.0.1 (Debian's pg_hba.conf asks for a password there).
as_postgres psql -q -c "ALTER USER postgres PASSWORD 'postgres'" >/dev/null
if [ "$(as_postgres psql -tAc "SELECT 1 FROM pg_database WHERE datname = '$PG_DB'")" != "1" ]; then
    log "creating database $PG_DB"
    as_postgres createdb "$PG_DB"
fi
for f in "$ROOT"/db/*.sql; do
    [ -e "$f" ] || continue
    PGOPTIONS="-c client_min_messages=warning" as_postgres psql -q -X -v ON_ERROR_STOP=1 --single-transaction -d "$PG_DB" < "$f" >/dev/null \
        || { log "loading $(basename "$f") failed"; exit 1; }
done
log "PostgreSQL ready, db/ loaded"

# ---- SQL Server stand-in (TDS on 127.0.0.1:$PORTAL_SQL_PORT, work handed to PostgreSQL) ----
if port_open "$SQL_PORT"; then
    log "SQL Server stand-in already listening on $SQL_PORT"
else
    log "building the SQL Server stand-in"
    dotnet build -c Release -nologo -v q "$ROOT/stubs/SqlServer/SqlServer.csproj" -o "$LOG_DIR/sqlserver-bin" > "$LOG_DIR/sqlserver-build.log" 2>&1 \
        || { cat "$LOG_DIR/sqlserver-build.log"; exit 1; }
    nohup dotnet "$LOG_DIR/sqlserver-bin/SqlServerStandIn.dll" >> "$LOG_DIR/sqlserver.log" 2>&1 &
    wait_port "$SQL_PORT" 60 || { tail -20 "$LOG_DIR/sqlserver.log"; exit 1; }
    log "SQL Server stand-in listening on $SQL_PORT (log: $LOG_DIR/sqlserver.log)"
fi

# ---- Redis (RedisCacheProvider, CacheInspectionService) ----
if ! command -v redis-server >/dev/null; then
    log "installing redis-server"
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq redis-server >/dev/null
fi
if ! port_open 6379; then
    redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --save '' --appendonly no --logfile "$LOG_DIR/redis.log"
    wait_port 6379 30
fi
log "Redis listening on 6379"

# ---- Azurite (AzureStorage*): the npm package azurite, blob service only ----
if [ ! -x /opt/azurite/node_modules/.bin/azurite-blob ]; then
    log "installing azurite"
    command -v npm >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq nodejs npm >/dev/null; }
    npm install --prefix /opt/azurite --no-audit --no-fund azurite >/dev/null
fi
if ! port_open 10000; then
    mkdir -p "$LOG_DIR/azurite"
    setsid nohup /opt/azurite/node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 \
        --location "$LOG_DIR/azurite" --skipApiVersionCheck --loose > "$LOG_DIR/azurite.log" 2>&1 < /dev/null &
    wait_port 10000 60
fi
log "Azurite listening on 10000"

# ---- SendGrid stand-in (stubs/SendGrid): PORTAL_SENDGRID_PORT (14340), PORTAL_SENDGRID_OUTBOX ----
SENDGRID_PORT="${PORTAL_SENDGRID_PORT:-14340}"
if ! port_open "$SENDGRID_PORT"; then
    dotnet build -c Release -nologo -v q "$ROOT/stubs/SendGrid/SendGrid.csproj" -o "$LOG_DIR/sendgrid-bin" > "$LOG_DIR/sendgrid-build.log" 2>&1 \
        || { cat "$LOG_DIR/sendgrid-build.log"; exit 1; }
    nohup dotnet "$LOG_DIR/sendgrid-bin/SendGrid.dll" >> "$LOG_DIR/sendgrid.log" 2>&1 &
    wait_port "$SENDGRID_PORT" 60
fi
log "SendGrid stand-in listening on $SENDGRID_PORT"

log "all started"
