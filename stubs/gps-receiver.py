#!/usr/bin/env python3
"""Stand-in for a GPS receiver (a device) on a serial port.

Opens a pseudo-terminal, links its slave end as the given COMn in the current directory (Mono opens
a port name as a path) and writes the given lines, CR LF ended, a few a second, but only while the
line is set to the receiver's baud rate, as a real receiver is unreadable at another rate.
Removes the link when it ends, also on SIGTERM.
Usage: gps-receiver.py COM7 [--baud 4800] LINE...
"""
import argparse, os, pty, signal, sys, termios, time, tty

parser = argparse.ArgumentParser()
parser.add_argument("port")
parser.add_argument("lines", nargs="+")
parser.add_argument("--baud", type=int, default=4800)
args = parser.parse_args()
speed = getattr(termios, "B%d" % args.baud)

master, slave = pty.openpty()
tty.setraw(slave)
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
os.symlink(os.ttyname(slave), args.port)
try:
    while True:
        for line in args.lines:
            if termios.tcgetattr(slave)[5] == speed:
                os.write(master, line.encode() + b"\r\n")
            time.sleep(0.2)
finally:
    os.remove(args.port)
