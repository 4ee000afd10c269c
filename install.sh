#!/bin/sh
# Installs what MindTex needs to build, run and test on Debian.
set -e
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete libgdiplus xvfb xauth libgl1-mesa-dri libopentk1.1-cil libassimp5 imagemagick xdotool xclip fonts-dejavu-core
