#!/usr/bin/env bash
# A stand-in for the target's compiler (the real one is not rebuilt): compile.sh SOURCES OUTPUT.
# Fails, with a message on stderr, when SOURCES holds no file; otherwise writes one object file,
# project.o, made from the sources into OUTPUT.
set -eu
sources=$1 output=$2
files=$(cd "$sources" 2>/dev/null && find . -type f | sort) || true
if [ -z "$files" ]; then
  echo "compile: no sources in $sources" >&2
  exit 1
fi
mkdir -p "$output"
while IFS= read -r file; do
  printf '@@ %s %s\n' "${file#./}" "$(wc -c < "$sources/$file")"
  cat "$sources/$file"
done <<< "$files" > "$output/project.o"
echo "compile: $(wc -l <<< "$files") sources into $output/project.o"
