#!/usr/bin/env bash
# Builds every part in All.slnx and runs the xunit tests under Mono and Xvfb.
# Prints the closing line "N passed, N failed"; exits non-zero on a build break or a failed test.
set -eu
cd "$(dirname "$0")"
export TEMP=${TEMP:-/tmp} MONO_IOMAP=all
dotnet build All.slnx -c Release -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
dlls=$(ls bin${WORKER:-}/*.Tests/*.Tests.dll)
rm -f bin${WORKER:-}/test-results.xml
xvfb-run -a mono "$runner" $dlls -noshadow -xml bin${WORKER:-}/test-results.xml || true
python3 - bin${WORKER:-}/test-results.xml <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    root = ET.parse(sys.argv[1]).getroot()
except Exception:
    print("0 passed, 1 failed"); sys.exit(1)
asm = root.findall("assembly")
passed = sum(int(a.get("passed", 0)) for a in asm)
failed = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in asm)
if not asm: failed = 1
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed else 0)
PY
