#!/usr/bin/env bash
# Starts the example: builds what it needs, starts the print-service stand-in on the port that
# BookOrders.xml names, then runs the example host on a sample project, under xvfb-run where there
# is no display. The stand-in stops when the example ends.
# Usage: bash example/start.sh book|prints [--update] [more ExampleHost arguments]
# The stand-in's own options come from PRINT_SERVICE_OPTIONS, e.g. "--upload-method PUT".
set -eu
cd "$(dirname "$0")/.."
dotnet build -nologo -v q example/ExampleHost.csproj
dotnet build -nologo -v q stubs/PrintService/PrintService.csproj

case "${1:-}" in
	book) sample=(example/samples/book.xml --cover example/samples/cover.jpg example/samples/page1.jpg) ;;
	prints) sample=(example/samples/prints.xml example/samples/page1.jpg example/samples/page2.jpg) ;;
	*) echo "usage: bash example/start.sh book|prints [--update] [ExampleHost arguments]" >&2; exit 2 ;;
esac
shift

mkdir -p example/data
export PATH="$PWD/stubs/bin:$PATH"
mono stubs/PrintService/bin/Debug/net48/PrintService.exe --user demo@example.com --password demo \
	--uploads example/data/uploads ${PRINT_SERVICE_OPTIONS:-} &
service=$!
trap 'kill $service' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/8642) 2>/dev/null; do sleep 0.2; done

run=(mono example/bin/Debug/net48/ExampleHost.exe example/data "${sample[0]}" "$@" "${sample[@]:1}")
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${run[@]}"; else "${run[@]}"; fi
