#!/usr/bin/env bash
# Builds the program and its tests, then runs every test under Mono (the README's test command).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/SeldaVik.Tests/SeldaVik.Tests.csproj -c Release -v q -clp:NoSummary
export MONO_IOMAP=all
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results=$(mktemp)
status=0
# Mono 6.8 sometimes crashes or hangs while it shuts down after the runner has written its
# results (thread teardown): the results file, not the runner's exit code, says whether the
# tests passed; a run that wrote no results fails. The whole run takes well under a minute,
# so a runner still alive after five minutes is stopped.
timeout -k 10 300 xvfb-run -a mono "$runner" tests/SeldaVik.Tests/bin/Release/net48/SeldaVik.Tests.dll \
  -noshadow -noappdomain -parallel none -xml "$results" || status=$?
python3 - "$results" "$status" <<'PY' && status=0 || status=1
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().find("assembly")
except ET.ParseError:
    sys.exit(f"the runner wrote no results (exit code {sys.argv[2]})")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
if sys.argv[2] != "0":
    print(f"(the runner exited with {sys.argv[2]} after writing its results)")
sys.exit(1 if int(a.get("failed")) or int(a.get("errors", "0")) or not int(a.get("total")) else 0)
PY
rm -f "$results"
exit $status
