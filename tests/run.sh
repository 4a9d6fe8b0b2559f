#!/usr/bin/env bash
# Builds the project and runs its tests against the started site, database and mail sink (start.sh).
set -euo pipefail
cd "$(dirname "$0")/.."
bash start.sh
dotnet test tests/KafaalaSystem.Tests.csproj
