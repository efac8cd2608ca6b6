#!/usr/bin/env bash
# Builds the solution and runs every test assembly under Mono with the xunit console runner.
set -uo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null 2>&1; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel >/dev/null || exit 1
fi
dotnet build CalvoMex.slnx -nologo -v q -clp:ErrorsOnly || exit 1
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
passed=0 failed=0 status=0
for dll in $(find . -path '*/bin/*' -name '*.Tests.dll' -not -path '*/obj/*' | sort); do
    out=$(MONO_IOMAP=all mono "$runner" "$dll" -noshadow 2>&1)
    code=$?
    echo "$out"
    total=$(echo "$out" | sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' | tail -1)
    if [ "$code" -ne 0 ] || [ -z "$total" ]; then status=1; fi
    read -r t e f <<< "${total:-0 1 0}"
    passed=$((passed + t - f)) failed=$((failed + f + e))
done
[ "$failed" -eq 0 ] || status=1
echo "tests: $passed passed, $failed failed"
exit $status
