#!/bin/sh
# Builds the pty shim (a stand-in helper, see ptyshim.c) into stubs/ptyshim/bin/ptyshim.so.
set -e
cd "$(dirname "$0")"
mkdir -p bin
# Built aside and moved in, so two test projects building at once never load a half-written file.
gcc -shared -fPIC -O2 -Wall -o bin/ptyshim.so.$$ ptyshim.c -ldl
mv -f bin/ptyshim.so.$$ bin/ptyshim.so
