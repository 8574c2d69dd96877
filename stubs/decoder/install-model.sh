#!/usr/bin/env bash
# Installs the stand-in model (model json + words.txt for stubs/decoder/online-decoder.py) where
# RDService's EngineManager looks: <DataRoot>/<container>/asrmodel/, DataRoot being .NET's
# CommonApplicationData (/usr/share on Linux) + GalmeRel/RubyDictation. No container argument:
# the data root itself, as for requests without x-rd-container-name.
set -euo pipefail
dir="/usr/share/GalmeRel/RubyDictation/${1:-}/asrmodel"
mkdir -p "$dir"
cp -r "$(dirname "$0")"/model/. "$dir"/
echo "$dir"
