#!/bin/sh
# Stand-in for the download host downloads.print-assistant.example: serves what the build put in bin/site
# (print-assistant/UpgradeClient.xml, the components' zips, the upgrade setup) on 127.0.0.1:80. The host name must
# point at this machine: echo "127.0.0.1 downloads.print-assistant.example" >> /etc/hosts
exec python3 -m http.server 80 --bind 127.0.0.1 --directory "$(dirname "$0")/bin/site"
