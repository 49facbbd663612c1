#!/usr/bin/env bash
# Starts the program for one job as the scheduler does: ./start.sh [JOB], from the folder the job
# should work in (DBConfig.QuickSMS beside build/QuickSMSSync.exe; see README).
top="$(cd "$(dirname "$0")" && pwd)"
. "$top/hosts.sh"
exec mono "$top/build/QuickSMSSync.exe" "$@"
