#!/usr/bin/env bash
# Stand-in for Windows sign-in (Integrated Security=SSPI) on Linux, where SqlClient signs in with
# Kerberos: a private realm of MIT's KDC from Debian's packages, on loopback, with its own config
# files in the folder given as $1, to which the caller points KRB5_CONFIG, KRB5_KDC_PROFILE and
# KRB5CCNAME (nothing in /etc changes). It holds principals for the user who runs it and for
# MSSQLSvc/localhost, which SqlClient asks a ticket for when the data source is (local), starts
# the KDC (its pid in $1/kdc.pid) and gets the user a ticket.
set -euo pipefail
dir=$1
realm=ESOJKA.TEST
port=${KDC_PORT:-60088}
cat > "$KRB5_CONFIG" <<EOF
[libdefaults]
	default_realm = $realm
	dns_lookup_kdc = false
	dns_lookup_realm = false
	rdns = false
	dns_canonicalize_hostname = false
[realms]
	$realm = {
		kdc = 127.0.0.1:$port
	}
[domain_realm]
	localhost = $realm
EOF
cat > "$KRB5_KDC_PROFILE" <<EOF
[kdcdefaults]
	kdc_listen = 127.0.0.1:$port
	kdc_tcp_listen = 127.0.0.1:$port
[realms]
	$realm = {
		database_name = $dir/principal
		key_stash_file = $dir/stash
	}
[logging]
	kdc = FILE:$dir/kdc.log
EOF
user=$(id -un)
kdb5_util create -s -r "$realm" -P "$(head -c 24 /dev/urandom | base64)" >/dev/null
kadmin.local -q "addprinc -randkey $user" >/dev/null 2>&1
kadmin.local -q "addprinc -randkey MSSQLSvc/localhost" >/dev/null 2>&1
kadmin.local -q "ktadd -k $dir/user.keytab $user" >/dev/null 2>&1
krb5kdc -P "$dir/kdc.pid"
kinit -k -t "$dir/user.keytab" "$user"
