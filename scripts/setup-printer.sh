#!/usr/bin/env bash
# Makes a default printer for Print: CUPS with the cups-pdf virtual printer "PDF", which writes
# each printed job as a PDF in $HOME/PDF. Does nothing where that printer is already up.
set -e
if lpstat -d 2>/dev/null | grep -q ": PDF$" && lpstat -p PDF 2>/dev/null | grep -q enabled; then
  exit 0
fi
if [ ! -x /usr/sbin/cupsd ] || [ ! -f /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq cups printer-driver-cups-pdf >/dev/null
fi
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
for i in $(seq 1 30); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 1; done
lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -o PageSize=Letter 2>/dev/null
lpoptions -d PDF >/dev/null
