#!/usr/bin/env bash
# Builds the program, then checks each outcome on drafts in a temporary folder.
cd "$(dirname "$0")/.." || exit 1
dotnet build -v q --nologo > /dev/null || { echo "build failed"; exit 1; }
program="$PWD/bin/Debug/net10.0/OutlookDraftOpen"
stubs="$PWD/stubs"
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0

# expect CODE TEXT PATH ARGS...: runs the program and wants CODE and TEXT in its output.
expect() {
    local code=$1 text=$2 path=$3
    shift 3
    PATH="$path" "$program" "$@" > "$tmp/out" 2>&1
    local got=$?
    if [ "$got" = "$code" ] && grep -qF "$text" "$tmp/out"; then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        echo "FAIL: $* wanted $code \"$text\", got $got: $(cat "$tmp/out")"
    fi
}

printf 'To: ann@example.com\nSubject: Hello\n\nBody\n' > "$tmp/draft.eml"
printf 'From: bob@example.com\n\nBody\n' > "$tmp/blank.eml"
mkdir "$tmp/slow"
printf '#!/bin/sh\nexec sleep 40\n' > "$tmp/slow/Microsoft.OutlookForWindows_8wekyb3d8bbwe"
chmod +x "$tmp/slow/Microsoft.OutlookForWindows_8wekyb3d8bbwe"

expect 0 "Launched." "$stubs:$PATH" "$tmp/draft.eml"
expect 2 "Usage:" "$stubs:$PATH"
expect 2 "Bad path:" "$stubs:$PATH" ""
expect 2 "No such file:" "$stubs:$PATH" "$tmp/missing.eml"
expect 3 "New Outlook did not open the draft." "$stubs:$PATH" "$tmp/blank.eml"
expect 3 "Launch failed: Win32Exception 0x80004005" "$PATH" "$tmp/draft.eml"
expect 4 "Timed out: Launching the draft" "$tmp/slow:$PATH" "$tmp/draft.eml"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
