# Starts and stops the tests' mail servers on loopback (Postfix and Dovecot from Debian's packages); sourced by tests/run.sh.
# The tests read the same settings from the environment, with the same defaults.
export TEST_SMTP_PORT=${TEST_SMTP_PORT:-10025} TEST_SMTPS_PORT=${TEST_SMTPS_PORT:-10465}
export TEST_POP3_PORT=${TEST_POP3_PORT:-10110} TEST_POP3S_PORT=${TEST_POP3S_PORT:-10995}
export TEST_MAIL_USER=${TEST_MAIL_USER:-tester} TEST_MAIL_PASS=${TEST_MAIL_PASS:-secret}
servers_dir=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd) servers_t=

servers_start() {
	local s=$servers_dir ca=/usr/local/share/ca-certificates/solvoza-test-localhost.crt p
	# The certificate for localhost, trusted by Mono too (ca-certificates-mono syncs its store).
	if ! cmp -s "$s/localhost.crt" $ca; then
		cp "$s/localhost.crt" $ca && update-ca-certificates >/dev/null
	fi
	servers_t=$(mktemp -d) && chmod 755 "$servers_t"
	mkdir "$servers_t/postfix" "$servers_t/spool" "$servers_t/mail" && chown 5000:5000 "$servers_t/mail"
	printf '%s:{PLAIN}%s\n' "$TEST_MAIL_USER" "$TEST_MAIL_PASS" >"$servers_t/passwd"
	for f in postfix/main.cf postfix/master.cf dovecot.conf; do
		sed -e "s|@T@|$servers_t|g; s|@TESTS@|$s|g; s|@SMTP@|$TEST_SMTP_PORT|; s|@SMTPS@|$TEST_SMTPS_PORT|" \
			-e "s|@POP3@|$TEST_POP3_PORT|; s|@POP3S@|$TEST_POP3S_PORT|" "$s/${f#postfix/}" >"$servers_t/$f"
	done
	# Postfix makes its private/ folder, where Dovecot puts the SASL socket, before either starts.
	postfix -c "$servers_t/postfix" check
	dovecot -c "$servers_t/dovecot.conf" </dev/null >/dev/null 2>&1
	postfix -c "$servers_t/postfix" start
	for p in $TEST_SMTP_PORT $TEST_SMTPS_PORT $TEST_POP3_PORT $TEST_POP3S_PORT; do
		for _ in {1..50}; do (exec 3<>/dev/tcp/127.0.0.1/$p) 2>/dev/null && break; sleep 0.2; done
	done
}

servers_stop() {
	[ -n "$servers_t" ] || return 0
	postfix -c "$servers_t/postfix" stop
	doveadm -c "$servers_t/dovecot.conf" stop
	rm -rf "$servers_t"
}
