#!/usr/bin/env bash
# Starts, once, what the program and its tests need on this machine: a desktop (Xvfb on :99).
# Sourced by start.sh and tests/run; .ci/run installs the packages first (see README).
export DISPLAY="${DISPLAY:-:99}"
if ! xdpyinfo -display "$DISPLAY" >/dev/null 2>&1; then
    Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
    for _ in $(seq 50); do xdpyinfo -display "$DISPLAY" >/dev/null 2>&1 && break; sleep 0.2; done
fi
