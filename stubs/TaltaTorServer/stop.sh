#!/usr/bin/env bash
# Stops the replacement for the catalogue API and the sign-in service started by start.sh
# (for $TALTATOR_PORT, default 5443).
exec "$(dirname "${BASH_SOURCE[0]}")/start.sh" stop
