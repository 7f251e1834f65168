#!/usr/bin/env python3
"""Stand-in for the FB2L web map service (heartbeat ingest).

FunkBrücke POSTs the heartbeat JSON of Fb2lWebHeartbeatErzeuger.KodiereJson
(Funkbruecke.Core) to FB2L_WEB_HEARTBEAT_URL (default http://127.0.0.1:8788/), with
"Authorization: Bearer <FB2L_INGEST_TOKEN>" when that is set
(Funkbruecke.Infrastructure/src/Netz/Fb2lWebKartenPublisher.cs). This stand-in listens on
loopback, refuses a wrong or missing token with 401 when it was started with one, refuses
anything that is not such a heartbeat with 400, keeps the latest heartbeat per station
(optionally in a JSON file) and lists what it holds on GET.

    python3 stubs/fb2l_webkarte.py [--port 8788] [--token GEHEIM] [--file /tmp/fb2l-karte.json]

Nothing of FunkBrücke loads this file; the program reaches it only through the URL.
"""

import argparse
import json
import os
import threading
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

# Fields the encoder writes for each station (Fb2lWebStation) and link (Fb2lWebLink).
STATIONSFELDER = {
    "rufzeichen": str, "name": str, "locator": str, "qth": str, "trx": str, "antenne": str,
    "zusatz": str, "softwareVersion": str, "maximalModus": str, "frequenz": str, "profil": str,
    "ttlSekunden": int, "audioRxAktiv": bool, "fb2DauerRxAktiv": bool, "txAktiv": bool,
    "pttAktiv": bool, "warteschlangeAuftraege": int, "appStatus": str, "fb2BereitPunkte": int,
    "fb2BereitGesamt": int, "fb2BereitStatus": str, "fb2OffenerPunkt": str,
}
LINKFELDER = {
    "nach": str, "modus": str, "qualitätProzent": int, "latenzMs": int,
    "paketverlustProzent": int, "vertrauenProzent": int, "von": str, "rttMs": int,
    "alterSekunden": int, "topologieDelta": bool,
}


def pruefe_objekt(wert, felder, name):
    """Returns an error text, or None when wert is an object with every field of the right type."""
    if not isinstance(wert, dict):
        return f"{name} ist kein Objekt."
    for feld, typ in felder.items():
        inhalt = wert.get(feld)
        # bool is a subclass of int in Python, so numbers must not be true/false.
        if not isinstance(inhalt, typ) or (typ is int and isinstance(inhalt, bool)):
            return f"{name}.{feld} fehlt oder ist kein {typ.__name__}."
    return None


def pruefe_heartbeat(daten):
    """Returns an error text, or None for a heartbeat as FunkBrücke sends it."""
    if not isinstance(daten, dict):
        return "Heartbeat ist kein JSON-Objekt."
    fehler = pruefe_objekt(daten.get("station"), STATIONSFELDER, "station")
    if fehler:
        return fehler
    if not daten["station"]["rufzeichen"].strip():
        return "station.rufzeichen ist leer."
    for liste, felder in (("stationen", STATIONSFELDER), ("links", LINKFELDER)):
        if not isinstance(daten.get(liste), list):
            return f"{liste} fehlt oder ist keine Liste."
        for nummer, eintrag in enumerate(daten[liste]):
            fehler = pruefe_objekt(eintrag, felder, f"{liste}[{nummer}]")
            if fehler:
                return fehler
    return None


class Karte:
    """Latest heartbeat per station callsign, optionally kept in a JSON file."""

    def __init__(self, datei):
        self.datei = datei
        self.sperre = threading.Lock()
        self.eintraege = {}
        if datei and os.path.exists(datei):
            with open(datei, encoding="utf-8") as quelle:
                self.eintraege = json.load(quelle)

    def speichere(self, heartbeat):
        rufzeichen = heartbeat["station"]["rufzeichen"].strip().upper()
        with self.sperre:
            self.eintraege[rufzeichen] = {
                "empfangen": datetime.now(timezone.utc).isoformat(timespec="seconds"),
                "station": heartbeat["station"],
                "stationen": heartbeat["stationen"],
                "links": heartbeat["links"],
            }
            if self.datei:
                temporaer = self.datei + ".tmp"
                with open(temporaer, "w", encoding="utf-8") as ziel:
                    json.dump(self.eintraege, ziel, ensure_ascii=False, indent=2)
                os.replace(temporaer, self.datei)
        return rufzeichen

    def liste(self):
        with self.sperre:
            return json.dumps(self.eintraege, ensure_ascii=False, indent=2)


class Anfrage(BaseHTTPRequestHandler):
    karte = None
    token = None

    def antworte(self, status, text, typ="text/plain; charset=utf-8", kopf=None):
        inhalt = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", typ)
        self.send_header("Content-Length", str(len(inhalt)))
        for name, wert in (kopf or {}).items():
            self.send_header(name, wert)
        self.end_headers()
        self.wfile.write(inhalt)

    def do_GET(self):
        self.antworte(200, self.karte.liste(), "application/json; charset=utf-8")

    def do_POST(self):
        laenge = int(self.headers.get("Content-Length") or 0)
        rumpf = self.rfile.read(laenge)
        if self.token and self.headers.get("Authorization", "") != f"Bearer {self.token}":
            self.antworte(401, "Ingest-Token fehlt oder ist falsch.", kopf={"WWW-Authenticate": "Bearer"})
            return
        try:
            daten = json.loads(rumpf.decode("utf-8"))
        except (UnicodeDecodeError, json.JSONDecodeError) as fehler:
            self.antworte(400, f"Kein gültiges JSON: {fehler}")
            return
        fehler = pruefe_heartbeat(daten)
        if fehler:
            self.antworte(400, "Heartbeat abgelehnt: " + fehler)
            return
        rufzeichen = self.karte.speichere(daten)
        antwort = {"angenommen": rufzeichen, "links": len(daten["links"]), "stationen": len(daten["stationen"])}
        self.antworte(200, json.dumps(antwort, ensure_ascii=False), "application/json; charset=utf-8")


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the FB2L web map service.")
    parser.add_argument("--port", type=int, default=8788, help="port on 127.0.0.1 (default 8788)")
    parser.add_argument("--token", default=os.environ.get("FB2L_INGEST_TOKEN") or None,
                        help="required Bearer token (default: FB2L_INGEST_TOKEN, if set; else none is checked)")
    parser.add_argument("--file", help="keep the stations in this JSON file (read at start, written on each heartbeat)")
    argumente = parser.parse_args()

    Anfrage.karte = Karte(argumente.file)
    Anfrage.token = argumente.token
    server = ThreadingHTTPServer(("127.0.0.1", argumente.port), Anfrage)
    print(f"FB2L-Webkarten-Stand-in bereit: http://127.0.0.1:{server.server_port}/"
          + (" (Token geprüft)" if argumente.token else ""), flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()


if __name__ == "__main__":
    main()
