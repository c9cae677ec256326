#!/bin/bash
# Installs unixODBC, psqlODBC and PostgreSQL, starts the server and creates the role and database that
# odbc.ini names (user and password: classmate). Run as root.
set -e
if ! dpkg -s unixodbc odbc-postgresql postgresql >/dev/null 2>&1; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y unixodbc odbc-postgresql postgresql
fi
pg_lsclusters -h | grep -q . || pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main
service postgresql start
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -v name=classmate -v password=classmate <<'SQL'
SELECT NOT EXISTS (SELECT FROM pg_roles WHERE rolname = :'name') AS no_role,
	NOT EXISTS (SELECT FROM pg_database WHERE datname = :'name') AS no_database \gset
\if :no_role
CREATE ROLE :"name" LOGIN PASSWORD :'password';
\endif
\if :no_database
CREATE DATABASE :"name" OWNER :"name";
\endif
SQL
