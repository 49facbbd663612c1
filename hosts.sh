#!/usr/bin/env bash
# Starts, once each, what the program and its tests need on this machine (README, "Hosts"):
# MariaDB with the MySQL jobs' databases and users, the SMTP replacement (aiosmtpd) for
# mail.sender-company.example, the SQL Server stand-in, the SMS gateway stand-in and Xvfb.
# Sourced by start.sh and tests/run; .ci/run installs the packages first.
top="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export QUICKSMS_VAR="${QUICKSMS_VAR:-/var/tmp/quicksms}"
export QUICKSMS_MAIL="$QUICKSMS_VAR/mail" QUICKSMS_SMS="$QUICKSMS_VAR/smsgateway.json"
export SQLSERVER_PORT="${SQLSERVER_PORT:-1433}" SMSGATEWAY_PORT="${SMSGATEWAY_PORT:-8808}"
export DISPLAY="${DISPLAY:-:99}"
mkdir -p "$QUICKSMS_VAR" "$QUICKSMS_MAIL/tmp" "$QUICKSMS_MAIL/new" "$QUICKSMS_MAIL/cur"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() { for _ in $(seq 100); do listening "$1" && return 0; sleep 0.2; done; echo "hosts.sh: nothing on port $1" >&2; }

# MariaDB: table names case-insensitive as on SQL Server; the MySQL jobs' databases and users.
conf=/etc/mysql/mariadb.conf.d/99-quicksms.cnf
if [ ! -f "$conf" ]; then
    printf '[mysqld]\nlower_case_table_names=1\ninnodb_flush_log_at_trx_commit=2\n' > "$conf"
    service mariadb stop >/dev/null 2>&1
fi
if ! mysqladmin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null
    wait_for 3306
fi
mysql <<'SQL'
CREATE DATABASE IF NOT EXISTS retailauditdb;
CREATE USER IF NOT EXISTS 'retailaudituser'@'%' IDENTIFIED BY '<password>';
GRANT ALL ON retailauditdb.* TO 'retailaudituser'@'%';
CREATE DATABASE IF NOT EXISTS dorlenixdb;
CREATE USER IF NOT EXISTS 'dorlenixu'@'%' IDENTIFIED BY 'YOUR_PASSWORD';
GRANT ALL ON dorlenixdb.* TO 'dorlenixu'@'%';
SQL

# The SMTP server that frmMain_Load names, on this machine; each mail lands in $QUICKSMS_MAIL.
grep -q 'mail.sender-company.example' /etc/hosts || echo '127.0.0.1 mail.sender-company.example' >> /etc/hosts
if ! listening 25; then
    /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$QUICKSMS_MAIL" >"$QUICKSMS_VAR/smtp.log" 2>&1 &
    wait_for 25
fi

if ! listening "$SQLSERVER_PORT"; then
    /usr/bin/python3 "$top/stubs/sqlserver/server.py" --port "$SQLSERVER_PORT" >"$QUICKSMS_VAR/sqlserver.log" 2>&1 &
    wait_for "$SQLSERVER_PORT"
fi

if ! listening "$SMSGATEWAY_PORT"; then
    /usr/bin/python3 "$top/stubs/smsgateway/server.py" --port "$SMSGATEWAY_PORT" --data "$QUICKSMS_SMS" >"$QUICKSMS_VAR/smsgateway.log" 2>&1 &
    wait_for "$SMSGATEWAY_PORT"
fi

if ! xdpyinfo -display "$DISPLAY" >/dev/null 2>&1; then
    Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
    for _ in $(seq 50); do xdpyinfo -display "$DISPLAY" >/dev/null 2>&1 && break; sleep 0.2; done
fi
