/*
 * Checks one sample of each packet kind (data, forwarding, beacon with topology, ping, pong, hop
 * and end acknowledgements, NACK and file blocks) by encoding it into a frame and decoding it
 * back. The result is a verdict with one numbered point per kind. Bewerte is the only entry point.
 * It shares one result list, one running sequence number and one mesh packet ID across all steps,
 * so the order of the steps decides each point's number and each frame's sequence number. Most
 * frames go through ErzeugeRahmen or ErzeugeRahmenText into Fb2RahmenCodec.Kodiere and are judged
 * by FuegePunktHinzu. The forwarding, topology and PONG checks decode their results inline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2RcPaketartenPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis);

public sealed record Fb2RcPaketartenBewertung(
    bool IstBestanden,
    string Status,
    string Detail,
    IReadOnlyList<Fb2RcPaketartenPunkt> Punkte);

public static class Fb2RcPaketartenPruefung
{
    /// <summary>
    /// Always yields exactly ten points, numbered "01" to "10". IstBestanden is true only if every
    /// point reports "OK".
    /// </summary>
    public static Fb2RcPaketartenBewertung Bewerte(
        string eigeneStation,
        string zielStation,
        string zwischenHop,
        ushort sequenznummer,
        Fb2UebertragungsModus modus,
        DateTimeOffset jetzt)
    {
        var punkte = new List<Fb2RcPaketartenPunkt>();
        // Each frame takes this value and post-increments it, so frames get consecutive numbers.
        // For example, starting at 100 gives data 100, forwarding 101 and so on up to NACK 107 and
        // file 108. Like any ushort increment, it wraps past 65535 in an unchecked context.
        var naechsteSequenz = sequenznummer;
        // Built once from the first sequence number and reused by the ping, pong, hop ACK, end ACK
        // and NACK payloads, so they all refer to the same packet.
        var meshDatenKennung = MeshPaketKennung.Erzeuge(eigeneStation, naechsteSequenz, jetzt);

        FuegePunktHinzu(
            punkte,
            "Daten",
            ErzeugeRahmen(
                Fb2UmschlagCodec.ErzeugeMesh(
                    "D",
                    naechsteSequenz++,
                    eigeneStation,
                    new[] { zwischenHop, zielStation },
                    "Kurzer RC-Text."),
                modus),
            "Nachricht bleibt mit Originalabsender und vollständigem Zielpfad lesbar.");

        // A three-hop path is built so forwarding at zwischenHop still has a further hop, DL1ABC,
        // before the target.
        var weiterumschlag = Fb2UmschlagCodec.ErzeugeMesh(
            "D",
            naechsteSequenz++,
            eigeneStation,
            new[] { zwischenHop, "DL1ABC", zielStation },
            "Mehrhop-RC-Text.");
        // Simulates handling at zwischenHop. Passing requires the original sender to be kept, the
        // first path entry to be marked as used, DL1ABC to become the next hop and the final
        // target to stay the same.
        var weiterleitung = Fb2UmschlagCodec.BereiteWeiterleitung(weiterumschlag, zwischenHop);
        var weiterleitungOk =
            weiterleitung.KannWeiterleiten &&
            weiterleitung.NaechsterUmschlag is not null &&
            weiterleitung.NaechsterUmschlag.AbsenderRufzeichen.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase) &&
            Fb2UmschlagCodec.IstHopMarkiert(weiterleitung.NaechsterUmschlag.Pfad[0]) &&
            weiterleitung.NaechsterUmschlag.NaechsterHop.Equals("DL1ABC", StringComparison.OrdinalIgnoreCase) &&
            weiterleitung.NaechsterUmschlag.ZielRufzeichen.Equals(zielStation, StringComparison.OrdinalIgnoreCase);
        // Numbered from the current list count, so this point is "02" because exactly one point
        // precedes it.
        punkte.Add(new Fb2RcPaketartenPunkt(
            (punkte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            "Weiterleitung",
            weiterleitungOk ? "OK" : "Sperre",
            weiterleitungOk
                ? $"{eigeneStation}>{zwischenHop}*,DL1ABC,{zielStation}: Originalabsender bleibt erhalten, Hop wird markiert."
                : "Weiterleitung unsicher: " + weiterleitung.Status + " " + weiterleitung.Detail));

        FuegePunktHinzu(
            punkte,
            "BAKE",
            ErzeugeRahmen(
                Fb2UmschlagCodec.ErzeugeBake(
                    naechsteSequenz++,
                    eigeneStation,
                    ErzeugeBakeMitTopologie(eigeneStation, zielStation)),
                Fb2NachbarModusAushandlung.BakeModus),
            "BAKE geht an BAKE, enthält eigene Profildaten, Nachbarn und Topologie.");

        // The beacon is encoded and decoded again with the short codec. ErzeugeBakeMitTopologie
        // supplies five links, so this passes only if the round trip yields exactly two links, all
        // with HopTiefe 2 to 6 and at least one with HopTiefe 6.
        var bakeTopologieOk =
            Fb2BakeKurzCodec.VersucheDekodieren(
                Fb2BakeKurzCodec.Kodiere(ErzeugeBakeMitTopologie(eigeneStation, zielStation)),
                out var bakeTopologie,
                out var bakeTopologieStatus) &&
            bakeTopologie is not null &&
            bakeTopologie.TopologieLinks.Count == 2 &&
            bakeTopologie.TopologieLinks.All(link => link.HopTiefe is >= 2 and <= 6) &&
            bakeTopologie.TopologieLinks.Any(link => link.HopTiefe == 6);
        punkte.Add(new Fb2RcPaketartenPunkt(
            (punkte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            "Topologie",
            bakeTopologieOk ? "OK" : "Sperre",
            bakeTopologieOk
                ? $"{bakeTopologie!.TopologieLinks.Count} frequenzsparsame Nachbar-von-Nachbar-Link(s) pro BAKE; HopTiefe 6 bleibt darstellbar."
                : "Topologie-BAKE nicht auswertbar: " + bakeTopologieStatus));

        var pingAnfrage = MeshPingCodec.ErzeugeAnfrage(eigeneStation, zielStation, jetzt);
        // Outbound ping: the request is wrapped as a forwarding payload from eigeneStation toward
        // zielStation, with a path so far of the sender and zwischenHop.
        var pingHinweg = MeshWeiterleitungCodec.Normalisiere(
            new MeshWeiterleitungNutzlast(
                zielStation,
                eigeneStation,
                new[] { eigeneStation, zwischenHop },
                4,
                MeshPingCodec.Kodiere(pingAnfrage),
                meshDatenKennung,
                jetzt.ToUnixTimeSeconds(),
                300,
                "Ping"),
            jetzt);
        FuegePunktHinzu(
            punkte,
            "PING/RTT",
            ErzeugeRahmenText(
                MeshWeiterleitungCodec.Kodiere(pingHinweg),
                naechsteSequenz++,
                eigeneStation,
                zwischenHop,
                modus),
            "Verdeckter PING läuft als technische Mesh-Nutzlast und kann RTT/PONG zuordnen.");

        // The reply is stamped 420 ms after the request, so the later receive time yields a
        // positive round trip.
        var pingAntwort = MeshPingCodec.ErzeugeAntwort(
            pingAnfrage,
            zielStation,
            jetzt.AddMilliseconds(420));
        // The return path runs from zielStation back through zwischenHop and keeps the same mesh
        // packet ID as the outbound ping.
        var pongRueckweg = MeshWeiterleitungCodec.Normalisiere(
            new MeshWeiterleitungNutzlast(
                eigeneStation,
                zielStation,
                new[] { zielStation, zwischenHop },
                4,
                MeshPingCodec.Kodiere(pingAntwort),
                meshDatenKennung,
                jetzt.ToUnixTimeSeconds(),
                300,
                "Pong"),
            jetzt);
        // Decodes in layers: frame, then UTF-8 forwarding text, then ping message, then RTT at a
        // receive time 450 ms after the request. Because && short-circuits, each out value is used
        // only after its decode succeeded, and any failure leaves pongRtt false.
        var pongRtt =
            Fb2RahmenCodec.VersucheDekodieren(
                ErzeugeRahmenText(
                    MeshWeiterleitungCodec.Kodiere(pongRueckweg),
                    naechsteSequenz++,
                    zielStation,
                    zwischenHop,
                    modus),
                out var pongRahmen,
                out var pongRahmenStatus) &&
            pongRahmen is not null &&
            MeshWeiterleitungCodec.VersucheDekodieren(
                Encoding.UTF8.GetString(pongRahmen.Nutzdaten),
                out var pongWeiterleitung,
                out var pongWeiterleitungStatus) &&
            pongWeiterleitung is not null &&
            MeshPingCodec.VersucheDekodieren(
                pongWeiterleitung.Nutzlast,
                out var pongMeldung,
                out var pongMeldungStatus) &&
            pongMeldung is not null &&
            MeshPingCodec.BerechneRtt(pongMeldung, jetzt.AddMilliseconds(450)) is { RttMs: > 0 };
        punkte.Add(new Fb2RcPaketartenPunkt(
            (punkte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            "PONG/RTT",
            pongRtt ? "OK" : "Sperre",
            pongRtt
                ? "PONG läuft technisch zurück; RTT wird aus Anfragezeit und Empfangszeit berechnet."
                : "PONG oder RTT konnte nicht aus der Mesh-Nutzlast berechnet werden."));

        // The hop ACK goes from zwischenHop back to eigeneStation. Like the end ACK and the NACK,
        // it always uses ZweiFskRobust, whatever modus is passed.
        FuegePunktHinzu(
            punkte,
            "Hop-ACK",
            ErzeugeRahmen(
                Fb2UmschlagCodec.ErzeugeHopBestaetigung(
                    naechsteSequenz++,
                    zwischenHop,
                    eigeneStation,
                    zielStation,
                    meshDatenKennung),
                Fb2UebertragungsModus.ZweiFskRobust),
            "Empfang wird direkt am vorherigen Hop bestätigt.");
        FuegePunktHinzu(
            punkte,
            "Ende-ACK",
            ErzeugeRahmen(
                Fb2UmschlagCodec.ErzeugeEndeZuEndeBestaetigung(
                    naechsteSequenz++,
                    zielStation,
                    new[] { zwischenHop, eigeneStation },
                    meshDatenKennung),
                Fb2UebertragungsModus.ZweiFskRobust),
            "Endziel bestätigt zurück zum Ursprung; Originalabsender bleibt nachvollziehbar.");
        // The NACK payload joins "N-", the shared mesh packet ID and ":CRC", so the rejection
        // names the packet it refers to.
        FuegePunktHinzu(
            punkte,
            "NACK",
            ErzeugeRahmen(
                Fb2UmschlagCodec.ErzeugeMesh(
                    "N",
                    naechsteSequenz++,
                    zielStation,
                    new[] { zwischenHop, eigeneStation },
                    "N-" + meshDatenKennung + ":CRC"),
                Fb2UebertragungsModus.ZweiFskRobust),
            "Negative Rückmeldung trägt Paketbezug und läuft robust zurück.");
        // 768 bytes cycling through 0 to 250 (wert % 251), Base64-encoded into 1024 characters.
        var datei = Convert.ToBase64String(Enumerable.Range(0, 768).Select(wert => unchecked((byte)(wert % 251))).ToArray());
        FuegePunktHinzu(
            punkte,
            "Datei/Blockdaten",
            ErzeugeRahmen(Fb2UmschlagCodec.ErzeugeDirekt("F", naechsteSequenz, eigeneStation, zielStation, datei), modus),
            "Blockdaten werden im Monitor als Datenmenge statt als Base64-Text dargestellt.");

        // Detail joins every point as "Bereich: Nachweis". Failed points carry their failure text
        // in Nachweis instead of the proof text.
        var alleOk = punkte.All(punkt => punkt.Status == "OK");
        return new Fb2RcPaketartenBewertung(
            alleOk,
            alleOk ? $"Paketarten-RC bereit: {punkte.Count} Paketarten geprüft." : "Paketarten-RC offen.",
            string.Join(" ", punkte.Select(punkt => punkt.Bereich + ": " + punkt.Nachweis)),
            punkte);
    }

    /// <summary>
    /// Sequence number, sender and receiver come from the envelope itself, so the frame header
    /// matches the encoded envelope.
    /// </summary>
    private static string ErzeugeRahmen(Fb2Umschlag umschlag, Fb2UebertragungsModus modus)
    {
        return ErzeugeRahmenText(
            Fb2UmschlagCodec.Kodiere(umschlag),
            umschlag.Sequenznummer,
            umschlag.AbsenderRufzeichen,
            umschlag.NaechsterHop,
            modus);
    }

    /// <summary>
    /// Fixed profile, two neighbours (zielStation and DB0NFB) and five topology links. Bewerte
    /// builds this twice, once for the BAKE frame and once for the topology round trip.
    /// </summary>
    private static Fb2BakeKurzNutzlast ErzeugeBakeMitTopologie(
        string eigeneStation,
        string zielStation)
    {
        return new Fb2BakeKurzNutzlast(
            "09345",
            "JO31MK",
            "Essen",
            "Paul",
            "FT-991A",
            "Drahtantenne",
            2,
            96,
            new[]
            {
                new Fb2BakeNachbarKurz(zielStation, 2, 94),
                new Fb2BakeNachbarKurz("DB0NFB", 2, 91)
            },
            new[]
            {
                new Fb2BakeTopologieLinkKurz(
                    eigeneStation,
                    "DB0NFB",
                    2,
                    94,
                    180,
                    6,
                    1),
                new Fb2BakeTopologieLinkKurz(
                    "DB0XYZ",
                    zielStation,
                    6,
                    80,
                    680,
                    15,
                    6),
                new Fb2BakeTopologieLinkKurz(
                    "DB0NFB",
                    "DL1ABC",
                    3,
                    91,
                    240,
                    8,
                    2),
                new Fb2BakeTopologieLinkKurz(
                    "DL1ABC",
                    "DK5XYZ",
                    4,
                    88,
                    320,
                    10,
                    3),
                new Fb2BakeTopologieLinkKurz(
                    "DK5XYZ",
                    "DB0XYZ",
                    5,
                    84,
                    450,
                    12,
                    4)
            });
    }

    /// <summary>
    /// Wraps any text as a packet frame by turning it into UTF-8 bytes and returns only the frame's
    /// text form.
    /// </summary>
    private static string ErzeugeRahmenText(
        string nutztext,
        ushort sequenznummer,
        string absender,
        string empfaenger,
        Fb2UebertragungsModus modus)
    {
        return Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            modus,
            sequenznummer,
            absender,
            empfaenger,
            Encoding.UTF8.GetBytes(nutztext)).RahmenText;
    }

    /// <summary>
    /// A point starts as "Sperre" and becomes "OK" only if the frame decodes and the monitor
    /// display recognises it.
    /// </summary>
    private static void FuegePunktHinzu(
        List<Fb2RcPaketartenPunkt> punkte,
        string bereich,
        string rahmenText,
        string nachweis)
    {
        var status = "Sperre";
        if (Fb2RahmenCodec.VersucheDekodieren(rahmenText, out var rahmen, out var detail) &&
            rahmen is not null)
        {
            var darstellung = Fb2MonitorDarstellungErzeuger.Erzeuge(rahmen);
            // Either an FB2 envelope or a monitor status starting with "FB2-Mesh-" counts as
            // recognised. The PING frame carries forwarding text rather than an encoded envelope,
            // and the prefix test gives such frames a second route to OK.
            if (darstellung.IstFb2Umschlag ||
                darstellung.Status.StartsWith("FB2-Mesh-", StringComparison.Ordinal))
            {
                status = "OK";
            }
        }

        // On failure the proof text is replaced by the decoder's detail, so Detail in the final
        // verdict shows why the frame failed.
        punkte.Add(new Fb2RcPaketartenPunkt(
            (punkte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            bereich,
            status,
            status == "OK" ? nachweis : "Rahmen nicht prüfbar: " + detail));
    }
}
