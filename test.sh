#!/bin/bash
# On a clean checkout: installs what is missing, builds, starts the site (start.sh) and runs the tests.
set -e
cd "$(dirname "$0")"
packages="mono-complete mono-fastcgi-server4 nginx mariadb-server curl"
dpkg -s $packages >/dev/null 2>&1 || {
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
}
dotnet build ExchInput.Web.csproj
bash start.sh
dotnet test tests
