#!/usr/bin/env bash
# Builds PWCore and its tests, starts a private MariaDB server for the database tests (its own
# data folder, listening on 127.0.0.1:3306 only), loads the schema, creates the user that
# src/App.config names, and runs every test under Xvfb with xunit's console runner on Mono.
# Run it from the project's root: bash tests/run.sh
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/tests/PWCore.Tests.csproj" -c Release -nologo -v q

data=$(mktemp -d)
trap 'kill $(cat "$data/mariadb.pid" 2>/dev/null) 2>/dev/null; sleep 1; rm -rf "$data"' EXIT
mariadb-install-db --no-defaults --datadir="$data/db" --user=root --skip-test-db \
  --lower-case-table-names=1 > "$data/install.log" 2>&1
mariadbd --no-defaults --datadir="$data/db" --user=root --bind-address=127.0.0.1 --port=3306 \
  --socket="$data/mariadb.sock" --pid-file="$data/mariadb.pid" --lower-case-table-names=1 \
  --skip-log-bin > "$data/server.log" 2>&1 &
for i in $(seq 1 60); do
  mariadb-admin --socket="$data/mariadb.sock" -uroot ping > /dev/null 2>&1 && break
  [ "$i" = 60 ] && { cat "$data/server.log"; exit 1; }
  sleep 1
done
mariadb --socket="$data/mariadb.sock" -uroot < "$root/src/sql/planetwar.sql"
mariadb --socket="$data/mariadb.sock" -uroot -e "
  CREATE USER 'planetwar'@'127.0.0.1' IDENTIFIED BY 'planetwar';
  CREATE USER 'planetwar'@'localhost' IDENTIFIED BY 'planetwar';
  GRANT ALL ON planetwar.* TO 'planetwar'@'127.0.0.1';
  GRANT ALL ON planetwar.* TO 'planetwar'@'localhost';"

# The runner is copied beside the tests, so that Application.StartupPath, where the window loads
# its Resources from, is the build's output folder as it is for PWCore.exe. It runs the tests in
# its own process and application domain with the tests' config as its own: Mono reads the
# settings from the entry program's config file.
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
cd "$root/tests/bin/Release/net48"
cp "$packages"/xunit.runner.console/2.9.3/tools/net472/xunit.{console.exe,runner.*.dll} .
cp PWCore.Tests.dll.config xunit.console.exe.config
xvfb-run -a mono xunit.console.exe PWCore.Tests.dll -noappdomain "$@"
