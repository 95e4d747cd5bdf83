#!/usr/bin/env bash
# Stand-in for the trainer host's training entry; not the real thing. Usage: train.sh "<initializer path>" <game pid>.
# Runs the stand-in trainer program, which ends when killed or when the game's process is gone.
dir="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
exec "${DOTNET_HOST_PATH:-dotnet}" "$dir/trainer/BrivoRo.Trainer.dll" "$1" "$2"
