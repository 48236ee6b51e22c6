#!/bin/bash
# Starts the stand-in for the portal server's web front (nginx, in the foreground):
#   start.sh ROOT [PORT]   stores and serves the uploads under ROOT on 127.0.0.1:PORT (8080)
set -e
root=$(realpath -m "$1")
mkdir -p "$root"
sed -e "s|ROOT|$root|g; s|PORT|${2:-8080}|" "$(dirname "$0")/nginx.conf" > "$root.conf"
exec nginx -c "$root.conf"
