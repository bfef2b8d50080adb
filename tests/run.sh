#!/usr/bin/env bash
# Builds everything, starts the stand-ins on 127.0.0.1 (hub :5080, OpenVidu :4443, s3rver :4568) and runs all tests
# under Xvfb. The stand-ins' output goes to a temporary folder that the tests read.
set -eu
cd "$(dirname "$0")/.."
dotnet build
(cd stubs/s3 && [ -d node_modules ] || npm ci --no-audit --no-fund)
logs=$(mktemp -d)
export HUB_LOG=$logs/hub.log OPENVIDU_LOG=$logs/openvidu.log S3_DATA=$logs/s3
mkdir -p "$S3_DATA"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
node stubs/s3/start.js "$S3_DATA" > "$logs/s3.log" 2>&1 &
dotnet stubs/InspireHub/bin/Debug/net10.0/InspireHub.dll --urls http://127.0.0.1:5080 --token inspire-dev-token > "$HUB_LOG" 2>&1 &
dotnet stubs/OpenViduServer/bin/Debug/net10.0/OpenViduServer.dll --urls http://127.0.0.1:4443 --secret MY_SECRET > "$OPENVIDU_LOG" 2>&1 &
for port in 4568 5080 4443; do
  timeout 60 bash -c "until curl -s -o /dev/null http://127.0.0.1:$port/; do sleep 0.5; done"
done
xvfb-run -a dotnet test --no-build tests/Program.Tests "$@"
