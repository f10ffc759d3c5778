#!/usr/bin/env bash
# Builds the placeholder fonts into 001_IndieEngine/Content/Fonts (the .xnb files are committed).
# Needs the dotnet tool dotnet-mgcb 3.8.3 and Debian's fonts-dejavu-core.
set -euo pipefail
cd "$(dirname "$0")"
out=../001_IndieEngine/Content
dotnet mgcb /@:fonts.mgcb /outputDir:"$out" /intermediateDir:/tmp/mgcb-obj
# Fonts.LoadContent sets Spacing -21 on "Vera 50" and -10 on the others.
python3 widen-glyphs.py "$out/Fonts/Vera 50.xnb" 21
python3 widen-glyphs.py "$out/Fonts/Vera 20.xnb" 10
python3 widen-glyphs.py "$out/Fonts/Doctor Soos Bold 30.xnb" 10
for f in "Vera 50" "Vera 20" "Doctor Soos Bold 30"; do cp "$out/Fonts/$f.xnb" "$out/Fonts/$f Shadow.xnb"; done
