#!/usr/bin/env bash
# The app's start on these machines: builds the app, starts the shop server stand-in on a free
# loopback port, then the stand-in phone with the Firebase stand-in pointed at that server. The
# server stops when the phone quits. Arguments go to the phone (--data DIR: the phone's data folder).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/Phone/Phone.csproj -nologo -v q >&2
dotnet build stubs/ShopServer/ShopServer.csproj -nologo -v q >&2
log=$(mktemp)
(cd stubs/ShopServer/bin/Debug/net10.0 && exec dotnet ShopServer.dll --urls http://127.0.0.1:0) >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until grep -q "ShopServer listening on" "$log"; do
  kill -0 $server 2>/dev/null || { cat "$log" >&2; exit 1; }
  sleep 0.2
done
address=$(grep -o "http://127.0.0.1:[0-9]*" "$log" | head -n 1)
echo "shop server stand-in: $address (its log: $log)" >&2
FIREBASE_DATABASE_EMULATOR_HOST=${address#http://} dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll "$@"
