#!/usr/bin/env bash
# Stand-in for the maker's update server: a static file server on loopback, port 8765, the address that
# App.config's VersionCheckUrl names. It serves version.txt (the version given, 99.0.0.0 by default, and the
# zip's URL) and the release zip, which holds setup.exe: the installer stand-in built from setup.cs.
# Usage: bash stubs/update-server/serve.sh [version]
set -euo pipefail
version=${1:-99.0.0.0}
name=twitterinanapp_${version//./_}
www=$(mktemp -d)
mcs -nologo -out:"$www/setup.exe" "$(dirname "$0")/setup.cs"
(cd "$www" && python3 -c "import zipfile, sys; zipfile.ZipFile(sys.argv[1], 'w').write('setup.exe')" "$name.zip" && rm setup.exe)
printf '%s\nhttp://localhost:8765/%s.zip\n' "$version" "$name" > "$www/version.txt"
exec python3 -m http.server 8765 --bind 127.0.0.1 --directory "$www"
