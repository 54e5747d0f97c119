#!/usr/bin/env bash
# The test of the program's one job: its whole output must equal tests/expected.txt.
cd "$(dirname "$0")/.."
if dotnet run | diff tests/expected.txt -; then
	echo "1 passed, 0 failed"
else
	echo "0 passed, 1 failed"
	exit 1
fi
