#!/usr/bin/env bash
# Host stand-in, not the program: one script installed under the names of the vendor's tools
# (wininfo, WinFlash, WinFlashs, pwdchk, chkcmos) that VeltaTro runs. It records each call as
# "name arguments" in tools.log of the folder that VELTATRO_HOST_DIR names, and exits with the
# code that the folder's file "exitcodes" gives: a line "name arguments<TAB>code" for that call,
# else a line "name<TAB>code" for the tool, else 0.
name=$(basename "$0" .exe)
call="$name${*:+ $*}"
dir=${VELTATRO_HOST_DIR:-.}
echo "$call" >> "$dir/tools.log"
code=$(awk -F '\t' -v call="$call" -v name="$name" '
    $1 == call { print $2; found = 1; exit }
    $1 == name && fallback == "" { fallback = $2 }
    END { if (!found) print (fallback == "" ? 0 : fallback) }' "$dir/exitcodes" 2>/dev/null)
exit "${code:-0}"
