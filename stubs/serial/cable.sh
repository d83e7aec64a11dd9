#!/bin/sh
# Stand-in of a serial cable to the unit's RS232 port: a pseudo-terminal pair made by socat.
# One end is the link named by the first argument (default /tmp/sv2-serial), for the device
# program's --serial setting; the other end is this program's standard input and output, the
# user's terminal, raw as a serial terminal is (Enter sends a carriage return, Ctrl+] ends it).
link=${1:-/tmp/sv2-serial}
if [ -t 0 ]; then
    exec socat -,rawer,escape=0x1d PTY,link="$link",rawer
fi
exec socat - PTY,link="$link",rawer
