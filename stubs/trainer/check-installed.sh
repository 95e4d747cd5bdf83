#!/usr/bin/env bash
# Stand-in for the trainer host's installation check; not the real thing. LLMSUCCESS when install.sh left
# its mark and the trainer program is there, else LLMFAIL.
dir="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
home="${BRIVORO_DATA_PATH:-$HOME/.brivoro}/Trainer"

if [ -f "$home/installed" ] && [ -f "$dir/trainer/BrivoRo.Trainer.dll" ]; then
    echo "LLMSUCCESS::7::Trainer installed"
else
    echo "LLMFAIL::0::Trainer not installed"
fi
