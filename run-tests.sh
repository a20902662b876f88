#!/usr/bin/env bash
# Builds the whole solution and runs every test assembly under Mono (one Xvfb for the run
# unless DISPLAY is given). Ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build MailClientSuite.sln -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }

xvfb_pid=
if [ -z "${DISPLAY:-}" ]; then
  for n in $(seq 87 120); do
    [ -e "/tmp/.X$n-lock" ] && continue
    Xvfb ":$n" -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
    xvfb_pid=$!
    export DISPLAY=":$n"
    for _ in $(seq 50); do [ -e "/tmp/.X11-unix/X$n" ] && break; sleep 0.1; done
    break
  done
fi
trap '[ -n "$xvfb_pid" ] && kill $xvfb_pid 2>/dev/null' EXIT

PKGS=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
RUNNER="$PKGS/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
rm -rf test-results; mkdir -p test-results; rc=0
for dll in tests/*/bin/Release/net48/*.Tests.dll; do
  mono "$RUNNER" "$dll" -noshadow -noColor -xml "test-results/$(basename "$dll" .dll).xml" || rc=1
done
cat test-results/*.xml 2>/dev/null | grep -o '<assembly [^>]*>' | awk '
  { for (i = 1; i <= NF; i++) { if ($i ~ /^passed=/) { gsub(/[^0-9]/, "", $i); p += $i }
                                if ($i ~ /^failed=/) { gsub(/[^0-9]/, "", $i); f += $i }
                                if ($i ~ /^errors=/) { gsub(/[^0-9]/, "", $i); f += $i } } }
  END { printf "%d passed, %d failed\n", p, f }'
exit $rc
