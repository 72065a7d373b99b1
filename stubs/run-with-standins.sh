#!/usr/bin/env bash
# Runs a command (the tests, the example) with the stand-ins that this machine lacks: the
# Kerberos KDC of kerberos/kdc.sh and the SQL Server stand-in (sqlserver/, built into build/bin/net48) on
# 127.0.0.1:1433; stops both when the command ends and passes on its exit code.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d)
export KRB5_CONFIG=$dir/krb5.conf KRB5_KDC_PROFILE=$dir/kdc.conf KRB5CCNAME=FILE:$dir/ccache
server=
stop() {
	[ -z "$server" ] || kill "$server" 2>/dev/null || true
	[ ! -f "$dir/kdc.pid" ] || kill "$(cat "$dir/kdc.pid")" 2>/dev/null || true
	rm -rf "$dir"
}
trap stop EXIT
"$here/kerberos/kdc.sh" "$dir"
mono "$here/../build/bin/net48/SqlServerStandIn.exe" > "$dir/sqlserver.log" 2>&1 &
server=$!
for i in $(seq 50); do
	(exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break
	sleep 0.2
done
"$@"
