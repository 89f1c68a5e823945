#!/usr/bin/env bash
# Installs what HR Extractor Bases needs on a Debian machine: Mono and Xvfb to run it, unixODBC
# with the mdbtools driver to read BD_HR_ADMIN.mdb, registered under the Windows driver's name.
set -e
faltan=""
for p in mono-complete xvfb xauth unixodbc odbc-mdbtools; do
  dpkg -s "$p" >/dev/null 2>&1 || faltan="$faltan $p"
done
if [ -n "$faltan" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $faltan
fi
if ! odbcinst -q -d -n "Microsoft Access Driver (*.mdb)" >/dev/null 2>&1; then
  printf '[Microsoft Access Driver (*.mdb)]\nDriver=libmdbodbc.so\n' | odbcinst -i -d -r
fi
