#!/usr/bin/env bash
# Builds the solution and runs every test under Mono inside Xvfb; prints "N passed, N failed" last.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD; B=$ROOT/build
mkdir -p "$B"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

dotnet build CFDi.sln -c Release -v q -nologo >"$B/build.log" 2>&1 || { grep -E "error|rror\(s\)" "$B/build.log" | sort -u | tail -40; exit 1; }

bash db/start.sh >/dev/null
# The ticket printer: a CUPS queue "TICKET" that prints to PDF files (cups-pdf).
pgrep -x cupsd >/dev/null || cupsd
lpstat -p TICKET >/dev/null 2>&1 || lpadmin -p TICKET -v cups-pdf:/ -E -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
export ODBCINI=$B/odbc.ini MONO_IOMAP=all
trap 'kill "$(cat "$B/mariadb/mysqld.pid")" 2>/dev/null || true' EXIT
# xunit runs in the tests' folder; the jobs log to C:\temp there, as on the till (MONO_IOMAP maps the backslashes).
mkdir -p "tests/CFDi.Tests/bin/Release/net48/C:/temp/PSFTWService"

PKG=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //; s:/*$::')
rm -f "$B/test-results.xml"
set +e
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$PKG/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  "$ROOT/tests/CFDi.Tests/bin/Release/net48/CFDi.Tests.dll" -nocolor -parallel none -xml "$B/test-results.xml"
rc=$?
set -e
if [ -s "$B/test-results.xml" ]; then
  sum() { grep -o '<assembly [^>]*' "$B/test-results.xml" | grep -o " $1=\"[0-9]*\"" | tr -dc '0-9\n' | awk '{s+=$1} END {print s+0}'; }
  echo "$(sum passed) passed, $(( $(sum failed) + $(sum errors) )) failed"
else
  echo "0 passed, 1 failed"; [ "$rc" -ne 0 ] || rc=1
fi
exit $rc
