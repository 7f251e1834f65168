#!/usr/bin/env python3
"""Stand-in for the Yaesu FT-991A transceiver on a serial port (CAT).

FunkBrücke drives the radio with the commands of YaesuCatBefehlssatz
(Funkbruecke.Infrastructure/src/Cat/YaesuCatKomponenten.cs). This stand-in opens a
pseudo-terminal, prints the device path to enter as CAT port in FunkBrücke (baud rate does
not matter on a pseudo-terminal) and answers each command from its own state: VFO A/B, mode,
PTT, power and tuner. Read commands answer like the radio, set commands answer nothing,
unknown or out-of-range commands answer "?;".

    python3 stubs/ft991a_cat.py [--link /tmp/ft991a]

Nothing of FunkBrücke loads this file; the program reaches it only through the port name.
"""

import argparse
import os
import pty
import re
import signal
import sys
import tty

# Mode codes after "MD0", as LeseBetriebsartAusAntwort maps them (C = DATA-USB).
BETRIEBSARTEN = {
    "1": "LSB", "2": "USB", "3": "CW-U", "4": "FM", "5": "AM", "6": "RTTY-L", "7": "CW-L",
    "8": "DATA-LSB", "9": "RTTY-U", "A": "DATA-FM", "B": "FM-N", "C": "DATA-USB",
    "D": "AM-N", "E": "C4FM",
}


class Funkgeraet:
    """State of the simulated radio and the answer to one CAT command."""

    def __init__(self, smeter):
        self.vfo_a = 14_074_000
        self.vfo_b = 7_074_000
        self.betriebsart = "C"
        self.ptt = "0"
        self.leistung = 50
        self.tuner = "0"
        self.smeter = smeter

    def antworte(self, befehl):
        """Takes one command without its ";" and returns the reply ("" for set commands)."""
        if befehl == "FA":
            return f"FA{self.vfo_a:09d};"
        if befehl == "FB":
            return f"FB{self.vfo_b:09d};"
        # Like the radio, a set command takes exactly nine digits.
        treffer = re.fullmatch(r"F([AB])(\d{9})", befehl)
        if treffer:
            frequenz = int(treffer.group(2))
            if not 30_000 <= frequenz <= 450_000_000:
                return "?;"
            if treffer.group(1) == "A":
                self.vfo_a = frequenz
            else:
                self.vfo_b = frequenz
            return ""
        if befehl == "AB":
            self.vfo_b = self.vfo_a
            return ""
        if befehl == "BA":
            self.vfo_a = self.vfo_b
            return ""
        if befehl == "SV":
            self.vfo_a, self.vfo_b = self.vfo_b, self.vfo_a
            return ""
        if befehl == "MD0":
            return f"MD0{self.betriebsart};"
        if len(befehl) == 4 and befehl.startswith("MD0") and befehl[3] in BETRIEBSARTEN:
            self.betriebsart = befehl[3]
            return ""
        if befehl == "TX":
            return f"TX{self.ptt};"
        if befehl in ("TX0", "TX1", "TX2"):
            self.ptt = befehl[2]
            return ""
        if befehl == "SM0":
            # While transmitting the receiver is muted and the S-meter reads zero.
            return f"SM0{0 if self.ptt != '0' else self.smeter:03d};"
        if befehl == "RM6":
            # SWR meter (0..255): zero on receive, low with the tuner on, higher without it.
            swr = 0 if self.ptt == "0" else (15 if self.tuner != "0" else 60)
            return f"RM6{swr:03d};"
        if befehl == "PC":
            return f"PC{self.leistung:03d};"
        treffer = re.fullmatch(r"PC(\d{3})", befehl)
        if treffer:
            watt = int(treffer.group(1))
            if not 5 <= watt <= 100:
                return "?;"
            self.leistung = watt
            return ""
        if befehl == "AC":
            return f"AC00{self.tuner};"
        if befehl in ("AC000", "AC001", "AC002"):
            self.tuner = befehl[4]
            return ""
        return "?;"


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the Yaesu FT-991A CAT port on a pseudo-terminal.")
    parser.add_argument("--link", help="also reachable under this path (symbolic link to the pseudo-terminal)")
    parser.add_argument("--smeter", type=int, default=120, help="S-meter reading 0..255 on receive (default 120)")
    parser.add_argument("--leise", action="store_true", help="do not print each command and reply")
    argumente = parser.parse_args()

    master, slave = pty.openpty()
    # Raw mode: no echo, no line editing, ";" and every other byte pass unchanged.
    tty.setraw(slave)
    pfad = os.ttyname(slave)
    if argumente.link:
        if os.path.islink(argumente.link):
            os.unlink(argumente.link)
        os.symlink(pfad, argumente.link)

    # SIGTERM ends like Ctrl+C, so the link is removed in both cases.
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(f"FT-991A-Stand-in bereit: CAT-Port {argumente.link or pfad}" + (f" (-> {pfad})" if argumente.link else ""), flush=True)

    funkgeraet = Funkgeraet(argumente.smeter)
    puffer = b""
    try:
        while True:
            # The stand-in keeps its own slave end open, so reading goes on after the program
            # closes the port and opens it again.
            puffer += os.read(master, 1024)
            while b";" in puffer:
                roh, puffer = puffer.split(b";", 1)
                befehl = roh.decode("ascii", "replace").strip()
                if not befehl:
                    continue
                antwort = funkgeraet.antworte(befehl)
                if antwort:
                    os.write(master, antwort.encode("ascii"))
                if not argumente.leise:
                    print(f"{befehl};  ->  {antwort or '(keine Antwort)'}", flush=True)
    except KeyboardInterrupt:
        pass
    finally:
        if argumente.link and os.path.islink(argumente.link):
            os.unlink(argumente.link)


if __name__ == "__main__":
    main()
