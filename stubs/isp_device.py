#!/usr/bin/env python3
"""Stand-in for the bootloader of the 8051 chip in a TX or RX unit (a device, not to be had here).

Opens a pseudo-terminal, prints the path of its port (type it into the program's COM port box),
and answers the bootloader protocol that src/ISPUpdate.cs speaks over a 64 KiB flash, blank 0xFF,
kept in the file named on the command line, so that what a job wrote can be read back.

    python3 stubs/isp_device.py FLASH_FILE
"""
import os
import sys
import tty

FLASH_SIZE = 0x10000
BLOCK = 512
ACK = b"\x5a"
VERSION = b"ISP-STUB 1.0"    # the 12 version bytes sent after the 0x87 handshake


def read_exactly(fd, count):
    data = b""
    while len(data) < count:
        data += os.read(fd, count - len(data))
    return data


def main():
    flash_file = sys.argv[1]
    if os.path.exists(flash_file):
        with open(flash_file, "rb") as f:
            flash = bytearray(f.read().ljust(FLASH_SIZE, b"\xff")[:FLASH_SIZE])
    else:
        flash = bytearray(b"\xff" * FLASH_SIZE)
    master, slave = os.openpty()
    tty.setraw(slave)    # the slave stays open here, so the master keeps working between the program's opens
    print(os.ttyname(slave), flush=True)
    addr = 0
    while True:
        cmd = read_exactly(master, 1)[0]
        if cmd == 0x81:                      # refresh boot code
            os.write(master, b"\x81")
        elif cmd == 0x87:                    # connect: echo, 0x0B, version
            os.write(master, b"\x87\x0b" + VERSION)
        elif cmd == 0x84:                    # set address: 0x84, M, L
            high_low = read_exactly(master, 2)
            addr = (high_low[0] << 8) | high_low[1]
            os.write(master, b"\x84" + high_low)
        elif cmd == 0x86:                    # write a block
            os.write(master, b"\x86")
            flash[addr:addr + BLOCK] = read_exactly(master, BLOCK)
            with open(flash_file, "wb") as f:
                f.write(flash)
            os.write(master, ACK)
        elif cmd == 0x85:                    # read a block
            os.write(master, b"\x85" + bytes(flash[addr:addr + BLOCK]) + ACK)


if __name__ == "__main__":
    main()
