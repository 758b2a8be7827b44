#!/bin/bash
# Starts the project's prosody (prosody/prosody.cfg.lua) in the background, with its data (accounts,
# log, pidfile) in a temp folder, $PROSODY_DATA or /tmp/carc-prosody-15222, and waits until its
# c2s port 15222 answers. Does nothing if the port already answers.
port=15222
up() { (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; }
if up; then echo "prosody: already on port $port"; exit 0; fi
export PROSODY_DATA=${PROSODY_DATA:-/tmp/carc-prosody-$port}
mkdir -p "$PROSODY_DATA"
nohup prosody -F --config "$(cd "$(dirname "$0")" && pwd)/prosody.cfg.lua" >>"$PROSODY_DATA/stdout.log" 2>&1 &
for i in $(seq 100); do
  if up; then echo "prosody: up on port $port, data in $PROSODY_DATA"; exit 0; fi
  sleep 0.2
done
echo "prosody: did not start; see $PROSODY_DATA" >&2
tail -20 "$PROSODY_DATA"/*.log >&2
exit 1
