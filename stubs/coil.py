#!/usr/bin/env python3
"""Stand-in for a Tesla-coil interrupter (a device, not rebuilt here).

It opens a pseudo-terminal and links it at the path it is given (a /dev/ttyUSB<n> link is listed
as a serial port by Mono), answers identify and read-settings the way TeslaController reads them,
and prints every frame it receives, decoded. Keep-alive bytes are counted once a second.

  python3 stubs/coil.py /dev/ttyUSB0 --name "Coil A" --type 0 --fw 1.4 [--short] [--mute]

--short answers read-settings with the first block only, as older firmware does; --mute answers
nothing, like a port with no coil behind it.
"""
import argparse
import os
import pty
import select
import signal
import sys
import time
import tty

# The fields of the write-settings frame in the order and widths TeslaController.WriteSettings
# sends them: a number is a width in bits (7-bit groups, high group first), "b" a bool and
# ("s", n) a fixed-width string.
WRITE_FIELDS = [
    ("maxPw", 14), ("maxFreq", 14), ("midiCutoffFreq", 14), ("midiPwAtCutoffFreq", 14),
    ("useNoteVolume", "b"), ("ocdR", 14), ("ocdK", 14), ("ocdCurrent", 14),
    ("interrupterSource", 7), ("deviceName", ("s", 21)), ("devicePin", ("s", 5)),
    ("utcUseTestFeedback", "b"), ("utcForcedStartPeriods", 7), ("testGeneratorDivider", 21),
    ("utcFeedbackFilter", 14), ("utcOutputPhase", "b"), ("utcOcdFilterTime", 14),
    ("utcLead", 21), ("utcUvloVoltage", 7), ("coilType", 7), ("maxQcwPw", 14),
    ("maxQcwFreqTenths", 14), ("menuPassword", ("s", 10)), ("midiRestart", "b"),
]
MIDI_LENGTHS = {0x80: 2, 0x90: 2, 0xA0: 2, 0xB0: 2, 0xC0: 1, 0xD0: 1, 0xE0: 2}


def say(text):
    print(text, flush=True)


def uint14(value):
    """LoadSettings reads 14-bit values low 7-bit group first."""
    return bytes([value & 127, (value >> 7) & 127])


def text(value, width):
    return value.encode("ascii")[:width].ljust(width, b"\0")


def settings(args):
    data = (uint14(150) + uint14(800) + uint14(300) + uint14(20) + bytes([1])
            + uint14(3300) + uint14(1089) + uint14(400) + bytes([1]))
    if not args.short:
        data += text(args.name, 21) + text("1234", 5)
        # Test generator divider 79: 160 MHz / (2 * 80) = 1 MHz.
        data += bytes([0, 3]) + uint14(79) + bytes([2, 0, 5]) + uint14(12) + bytes([20, args.type])
        data += uint14(40) + uint14(125)
        data += text("", 10) + bytes([1])
    return data


def decode_write(payload):
    values, i = [], 0
    for name, kind in WRITE_FIELDS:
        if kind == "b":
            value, i = payload[i] == 1, i + 1
        elif isinstance(kind, tuple):
            value, i = repr(payload[i:i + kind[1]].rstrip(b"\0").decode("ascii")), i + kind[1]
        else:
            value, n = 0, kind // 7
            for b in payload[i:i + n]:
                value = (value << 7) | b
            i += n
        values.append("%s=%s" % (name, value))
    return " ".join(values)


def sysex(cmd, payload, args, master):
    if cmd == 1:
        say("identify")
        if not args.mute:
            major, minor = (int(v) for v in args.fw.split("."))
            os.write(master, bytes([5, 1, 0, major, minor, 0]))
    elif cmd == 5:
        say("read settings")
        if not args.mute:
            data = settings(args)
            os.write(master, bytes([len(data)]) + data)
    elif cmd == 6:
        say("write settings: " + decode_write(payload))
    elif cmd == 3:
        say("simple pulse: width %d" % ((payload[0] << 7) | payload[1]))
    elif cmd == 15:
        say("QCW pulse: width %d, off %d" % ((payload[0] << 7) | payload[1], (payload[2] << 7) | payload[3]))
    else:
        say("command %d: %s" % (cmd, payload.hex(" ")))


def midi(status, data):
    kind = status & 0xF0
    if kind == 0x90:
        say("note on: pitch %d velocity %d" % (data[0], data[1]))
    elif kind == 0x80:
        say("note off: pitch %d velocity %d" % (data[0], data[1]))
    elif kind == 0xB0:
        say("control change: controller %d value %d" % (data[0], data[1]))
    elif kind == 0xE0:
        say("pitch bend: %d" % (data[0] | (data[1] << 7)))
    else:
        say("MIDI %02x %s" % (status, bytes(data).hex(" ")))


def main():
    parser = argparse.ArgumentParser(description="Tesla-coil interrupter stand-in on a pseudo-terminal")
    parser.add_argument("link", help="path of the link to the pseudo-terminal, e.g. /dev/ttyUSB0")
    parser.add_argument("--name", default="Tesla")
    parser.add_argument("--type", type=int, default=0, help="coil type: 0 DRSSTC, 1 SSTC, 2 QCW")
    parser.add_argument("--fw", default="1.0", help="firmware version MAJOR.MINOR")
    parser.add_argument("--short", action="store_true", help="answer read-settings with the first block only")
    parser.add_argument("--mute", action="store_true", help="answer nothing")
    args = parser.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    name = os.ttyname(slave)
    os.close(slave)
    if os.path.islink(args.link):
        os.unlink(args.link)
    os.symlink(name, args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    say("coil %r (type %d, FW v%s) on %s -> %s" % (args.name, args.type, args.fw, args.link, name))

    poller = select.poll()
    poller.register(master, select.POLLIN)
    opened, frame, status, data, keep_alive, counted = False, None, 0, [], 0, time.time()
    try:
        while True:
            events = poller.poll(200)
            if time.time() - counted >= 1:
                if keep_alive:
                    say("keep-alive x%d" % keep_alive)
                keep_alive, counted = 0, time.time()
            hung_up = any(e & select.POLLHUP for _, e in events)
            if hung_up:
                if opened:
                    say("port closed")
                opened = False
                time.sleep(0.1)
                continue
            if not opened:
                say("port opened")
                opened = True
            if not events:
                continue
            for b in os.read(master, 4096):
                if frame is not None:
                    if b == 0xF7:
                        sysex(frame[0], bytes(frame[1:]), args, master)
                        frame = None
                    else:
                        frame.append(b)
                elif b == 0xF0:
                    frame = []
                elif b == 0xF8:
                    keep_alive += 1
                elif b == 0xFF:
                    say("system reset")
                elif b >= 0x80:
                    status, data = (b if b < 0xF0 else 0), []
                elif status:
                    data.append(b)
                    if len(data) == MIDI_LENGTHS[status & 0xF0]:
                        midi(status, data)
                        data = []
    finally:
        os.unlink(args.link)


if __name__ == "__main__":
    main()
