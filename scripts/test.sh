#!/usr/bin/env bash
# Builds everything and runs the tests (PostgreSQL must be running with the databases scripts/db.sh makes).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
dotnet test tests/ConsultaAlunos.Tests -nologo
