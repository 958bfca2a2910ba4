#!/bin/bash
# Installs what is missing (Debian and npm packages), builds the blog and runs its tests
set -e
cd "$(dirname "$0")"
packages="mono-complete mono-fastcgi-server4 nginx-light libmono-microsoft-web-infrastructure1.0-cil"
if ! dpkg -s $packages > /dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $packages
fi
npm ci --no-audit --no-fund
mkdir -p src/Scripts/Framework
cp node_modules/jquery/dist/jquery.min.js node_modules/knockout/build/output/knockout-latest.js src/Scripts/Framework/
dotnet test tests/MvcLiteBlog.Tests
