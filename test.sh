#!/bin/bash
# Builds the application and its tests, starts the application as run.sh does, runs the tests, stops it.
set -e
cd "$(dirname "$0")"
export PORT=${PORT:-8080}
dotnet build src/Eyewear_Store_System -nologo -v q
dotnet build tests/Eyewear_Store_System.Tests -nologo -v q
mkdir -p run
./run.sh > run/test-run.log 2>&1 &
trap 'kill %1 2>/dev/null; wait' EXIT
for i in $(seq 120); do
    curl -sf -o /dev/null "http://127.0.0.1:$PORT/" && break
    sleep 1
done
APP_URL=http://127.0.0.1:$PORT MAIL_LOG=$PWD/run/mail.log \
    mono ~/.nuget/packages/nunit.consolerunner/3.16.3/tools/nunit3-console.exe \
    tests/Eyewear_Store_System.Tests/bin/Eyewear_Store_System.Tests.dll --noresult
