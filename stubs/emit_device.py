#!/usr/bin/env python3
"""Stand-in for a timing unit on a serial port, for machines without one.

It opens a pseudo-terminal, prints the path of its serial end and answers the commands the
program sends (/ST, /CD<n>, /SC<HH:mm:ss>, /SD<dd.MM.yyyy>, /CL, /SHOWLIST) with status frames
built from its current state: STX, tab-separated rows, one check byte, ETX. An ESD answers
/SHOWLIST with its start list, one ';'-separated frame a line, then a status frame.
Point the program at it with EMIT_SERIAL_PORTS=<printed path>.
"""
import argparse
import datetime
import os
import pty
import tty

parser = argparse.ArgumentParser()
parser.add_argument("--type", default="ECU", choices=["ECU", "ECB", "ESD", "ETS", "eScan", "eLink"])
parser.add_argument("--serial", default="1001")
parser.add_argument("--code", type=int, default=0)
parser.add_argument("--firmware", default="1.0")
parser.add_argument("--battery", type=int, default=100, help="percent")
parser.add_argument("--charging", action="store_true")
parser.add_argument("--offset", type=float, default=0.0, help="seconds its clock is ahead of this machine's")
parser.add_argument("--backup", type=int, default=0, help="messages in its backup")
parser.add_argument("--startlist", nargs="*", default=[], help="lines such as '1;Anna;OK Linne'")
args = parser.parse_args()

offset = datetime.timedelta(seconds=args.offset)


def frame(text):
    data = text.encode("utf-8")
    check = 0
    for b in data:
        check ^= b
    return b"\x02" + data + bytes([check | 0x80]) + b"\x03"


def status():
    clock = datetime.datetime.now() + offset
    volts = 3.5 + 0.007 * args.battery
    return frame("\t".join([
        "I%s-%s-1-v%s" % (args.type, args.serial, args.firmware),
        "M%d" % args.backup,
        "W" + clock.strftime("%H:%M:%S.") + "%03d" % (clock.microsecond // 1000),
        "C%d" % args.code,
        "Y" + args.serial,
        "A%.2fV-%.2fV-%s-%d" % (volts, volts, "+" if args.charging else "0", args.battery),
    ]))


def answer(command):
    global offset
    now = datetime.datetime.now()
    if command.startswith("/CD"):
        args.code = int(command[3:])
    elif command.startswith("/SC"):
        told = datetime.datetime.strptime(command[3:], "%H:%M:%S").time()
        offset = datetime.datetime.combine((now + offset).date(), told) - now
    elif command.startswith("/SD"):
        told = datetime.datetime.strptime(command[3:], "%d.%m.%Y").date()
        offset = datetime.datetime.combine(told, (now + offset).time()) - now
    elif command == "/CL":
        args.backup = 0
    elif command == "/SHOWLIST" and args.type == "ESD":
        return b"".join(frame(line) for line in args.startlist) + status()
    elif command != "/ST":
        return b""
    return status()


master, slave = pty.openpty()
tty.setraw(slave)
print(os.ttyname(slave), flush=True)
pending = b""
while True:
    # The serial end stays open here too, so this read waits for the program's bytes.
    pending += os.read(master, 1024)
    while b"\n" in pending:
        line, pending = pending.split(b"\n", 1)
        os.write(master, answer(line.strip().decode("utf-8", "replace")))
