#!/usr/bin/env bash
# Builds the program and its tests, then runs every test under Mono (the README's test command).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/SeldaVik.Tests/SeldaVik.Tests.csproj -c Release -v q -clp:NoSummary
export MONO_IOMAP=all
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results=$(mktemp)
status=0
xvfb-run -a mono "$runner" tests/SeldaVik.Tests/bin/Release/net48/SeldaVik.Tests.dll \
  -noshadow -parallel none -xml "$results" || status=$?
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
rm -f "$results"
exit $status
