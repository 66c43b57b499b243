#!/usr/bin/env bash
# Starts PostgreSQL if it is not running and makes the role and the databases the program connects to (one a BdItem).
# The tables come from the program itself (BDsUpdater applies src/App_Data/BDsUpdater at start).
set -euo pipefail
if ! pg_isready -q -h 127.0.0.1; then
  pg_ctlcluster 15 main start || service postgresql start
  for _ in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
fi
psql_() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtA $*"; }
[ "$(psql_ "-c \"SELECT 1 FROM pg_roles WHERE rolname='consulta'\"")" = 1 ] || psql_ "-c \"CREATE ROLE consulta LOGIN PASSWORD 'consulta'\""
for db in ident basico profissional recorrentes misi imagens utilizadores faturacao; do
  [ "$(psql_ "-c \"SELECT 1 FROM pg_database WHERE datname='consulta_$db'\"")" = 1 ] || psql_ "-c \"CREATE DATABASE consulta_$db OWNER consulta\""
done
