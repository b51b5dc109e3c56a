#!/bin/sh
# Stand-in for a program the suite starts by name that cannot run here (the WPF desktop app, the
# manager): records the name and arguments it was started with in $MIRATIX_HOSTS/started.log.
echo "$(basename "$0") $*" | tee -a "${MIRATIX_HOSTS:-/tmp}/started.log"
