#!/usr/bin/env bash
# Starts the SQL Server stand-in: PostgreSQL with the database taskdb (db/schema.sql and the
# sample data in db/sample), then stubs/TdsStandIn on 127.0.0.1:14330 in the background.
# Run as root; each run loads the database afresh.
set -euo pipefail
cd "$(dirname "$0")/.."

PORT=14330
PGURL="postgresql://taskupdate:taskupdate@127.0.0.1/taskdb"
PGVER=$(ls /usr/lib/postgresql | sort -V | tail -n 1)

pg_ctlcluster "$PGVER" main status >/dev/null || pg_ctlcluster "$PGVER" main start
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
SET client_min_messages TO warning;
SELECT 'CREATE ROLE taskupdate LOGIN PASSWORD ''taskupdate'''
	WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'taskupdate') \gexec
DROP DATABASE IF EXISTS taskdb WITH (FORCE);
CREATE DATABASE taskdb OWNER taskupdate;
SQL
psql -q -v ON_ERROR_STOP=1 "$PGURL" -f db/schema.sql
for table in stplhdr stplitem task dbo.useraccount schdtl; do
	psql -q -v ON_ERROR_STOP=1 "$PGURL" -c "\\copy $table FROM 'db/sample/${table#dbo.}.csv' CSV HEADER"
done

pkill -f 'TdsStandIn.dll' || true
dotnet build -v q -nologo stubs/TdsStandIn -o stubs/TdsStandIn/out >/dev/null
nohup dotnet stubs/TdsStandIn/out/TdsStandIn.dll "$PORT" \
	"Host=127.0.0.1;Username=taskupdate;Password=taskupdate;Database=taskdb" >/tmp/tdsstandin.log 2>&1 &
for _ in $(seq 50); do
	if (: </dev/tcp/127.0.0.1/$PORT) 2>/dev/null; then
		echo "SQL Server stand-in listening on 127.0.0.1:$PORT"
		exit 0
	fi
	sleep 0.2
done
echo "SQL Server stand-in did not start; see /tmp/tdsstandin.log" >&2
exit 1
