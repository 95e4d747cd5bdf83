#!/usr/bin/env bash
# Stand-in for the trainer host's installer; not the real thing. Reports its steps as LLM::<step>::<message>,
# ends with LLMSUCCESS::7::<message> (or LLMFAIL::<step>::<message>) and leaves the mark that
# check-installed.sh looks for.
dir="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
home="${BRIVORO_DATA_PATH:-$HOME/.brivoro}/Trainer"

fail() { echo "LLMFAIL::$1::$2"; exit 1; }
# Each step takes a moment, as an installer's do, so the title screen's progress bar shows it.
step() { echo "LLM::$1::$2"; sleep 0.1; }

step 1 "Checking the system"
command -v "${DOTNET_HOST_PATH:-dotnet}" >/dev/null 2>&1 || fail 1 "The .NET runtime is missing"
step 2 "Creating the trainer folder"
mkdir -p "$home" || fail 2 "Cannot create $home"
step 3 "Finding the trainer"
[ -f "$dir/trainer/BrivoRo.Trainer.dll" ] || fail 3 "The trainer program is missing from $dir/trainer"
step 4 "Checking the trainer runs"
"${DOTNET_HOST_PATH:-dotnet}" "$dir/trainer/BrivoRo.Trainer.dll" >/dev/null 2>&1
[ $? -eq 2 ] || fail 4 "The trainer program does not start"
step 5 "Writing the configuration"
echo "trainer=$dir/trainer/BrivoRo.Trainer.dll" > "$home/trainer.cfg" || fail 5 "Cannot write the configuration"
step 6 "Marking the installation"
date -u +%Y-%m-%dT%H:%M:%SZ > "$home/installed" || fail 6 "Cannot write the installation mark"
echo "LLMSUCCESS::7::Trainer installed"
