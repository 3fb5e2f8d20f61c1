#!/usr/bin/env bash
# Builds the stand-ins for Windows' user32, kernel32, wininet and the maker's utils.dll into
# stubs/build, with a Mono config that sends kernel32.dll imports to libkernel32.so.
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/build"
for lib in user32 kernel32 wininet utils; do
  gcc -shared -fPIC -O2 -o "$here/build/lib$lib.so" "$here/native/$lib.c"
done
perl -0pe 's|<dllmap dll="i:kernel32.dll">.*?</dllmap>|<dllmap dll="i:kernel32.dll" target="libkernel32.so"/>|s' /etc/mono/config > "$here/build/mono.config"
