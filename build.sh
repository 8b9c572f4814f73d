#!/usr/bin/env bash
# Builds every part in All.slnx and runs the xunit tests under Mono and Xvfb, each test assembly as a
# first run: in a fresh HOME (so a fresh Mono registry and %AppData%).
# Prints the closing line "N passed, N failed"; exits non-zero on a build break or a failed test.
set -eu
cd "$(dirname "$0")"
export TEMP=${TEMP:-/tmp} MONO_IOMAP=all
dotnet build All.slnx -c Release -nologo -v q
bin=$PWD/bin${WORKER:-}
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rm -f "$bin"/test-results-*.xml
results=()
for dll in "$bin"/*.Tests/*.Tests.dll; do
  name=$(basename "$dll" .dll)
  # Mono now and then hangs unloading a test domain after its last test: such a run, with no results, runs once more.
  for try in 1 2; do
    [ -f "$bin/test-results-$name.xml" ] && break
    home=$(mktemp -d)
    # what the build installed in %AppData% (the template database and the helper programs), as an installer would
    for app in SetTags CaptionPro; do
      mkdir -p "$home/.config/$app"
      cp ~/.config/$app/FindAlike_Load.vdb5 ~/.config/$app/Restart.bat ~/.config/$app/*.exe "$home/.config/$app/" 2>/dev/null || true
    done
    HOME=$home timeout 600 xvfb-run -a mono "$runner" "$dll" -noshadow -xml "$bin/test-results-$name.xml" || true
    rm -rf "$home"
  done
  results+=("$bin/test-results-$name.xml")
done
python3 - "${results[@]}" <<'PY'
import sys, xml.etree.ElementTree as ET
passed = failed = 0
for f in sys.argv[1:]:
    try:
        asm = ET.parse(f).getroot().findall("assembly")
    except Exception:
        asm = []
    if not asm: failed += 1
    passed += sum(int(a.get("passed", 0)) for a in asm)
    failed += sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in asm)
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed or not passed else 0)
PY
