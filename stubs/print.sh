#!/usr/bin/env bash
# Stand-in for a printer: prints a job into the Win32_PrintJob folder of $SPOOL_DIR, page by
# page, as the spooler reports it, and removes the job once it is printed.
# Usage: stubs/print.sh PRINTER DOCUMENT PAGES [COPIES [COLOR]]   (COLOR: Color or Monochrome)
set -euo pipefail

if [ $# -lt 3 ] || [ -z "${SPOOL_DIR:-}" ]; then
  echo "usage: SPOOL_DIR=folder $0 PRINTER DOCUMENT PAGES [COPIES [COLOR]]" >&2
  exit 2
fi
printer=$1 document=$2 pages=$3 copies=${4:-1} color=${5:-Monochrome}
jobs="$SPOOL_DIR/Win32_PrintJob"
mkdir -p "$jobs"

# The next job id is kept in the folder, so that ids grow across runs.
id=$(( $(cat "$SPOOL_DIR/next_job_id" 2>/dev/null || echo 0) + 1 ))
echo "$id" > "$SPOOL_DIR/next_job_id"

# Writes the job's state whole: a temporary file beside the folder, then mv.
write_state() {
  cat > "$SPOOL_DIR/.job-$id" <<STATE
JobId=$id
Name=$printer, $id
Document=$document
Owner=$(id -un)
HostPrintQueue=\\\\$(hostname)
Color=$color
PaperSize=A4
TotalPages=$pages
PagesPrinted=$1
Copies=$copies
Duplex=1
StatusMask=$2
STATE
  mv "$SPOOL_DIR/.job-$id" "$jobs/$id"
}

write_state 0 8
for page in $(seq 1 "$pages"); do
  sleep 0.5
  write_state "$page" 16
done
sleep 0.5
write_state "$pages" 128
sleep 1
rm -f "$jobs/$id"
echo "printed job $id: $document, $pages pages on $printer"
