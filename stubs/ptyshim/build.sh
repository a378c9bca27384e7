#!/bin/sh
# Builds the pty shim (a stand-in helper, see ptyshim.c) into stubs/ptyshim/bin/ptyshim.so.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/ptyshim.so ptyshim.c -ldl
