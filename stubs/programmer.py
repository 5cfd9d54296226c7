#!/usr/bin/env python3
"""Stand-in for the Arduino-based PIC programmer with a PIC on it, a device these machines lack.
python3 stubs/programmer.py PATH opens a pseudo-terminal, links PATH to its slave side and, until
it is ended, answers the programmer's serial protocol from 8192 words of program memory."""
import os, pty, sys, tty

master, slave = pty.openpty()  # slave kept open: the master survives the program closing the port
tty.setraw(slave)
path = sys.argv[1]
if os.path.lexists(path):
    os.remove(path)
os.symlink(os.ttyname(slave), path)
memory = [0x3FFF] * 8192
loaded = {}
address = 0
buf = b""
while True:
    buf += os.read(master, 256)
    while buf and not (buf[:1] == b"l" and len(buf) < 15):
        command, buf = buf[:1], buf[1:]
        if command == b"r":
            os.write(master, format(memory[address], "014b").encode())
            continue
        if command == b"s":
            address = 0
        elif command == b"b":
            memory = [0x3FFF] * 8192
        elif command in (b"W", b"w"):
            for a, word in loaded.items():
                memory[a] = word
            loaded.clear()
        elif command == b"l":
            loaded[address], buf = int(buf[:14], 2), buf[14:]
        elif command == b"i":
            address = (address + 1) % 8192
        elif command != b"E":
            continue
        os.write(master, b"D")
