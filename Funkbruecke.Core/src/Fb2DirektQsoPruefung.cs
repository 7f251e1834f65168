/*
 * Tracks one direct FB2 exchange as a state record and classifies every received frame against it.
 * KeinQso gives the idle state, and BeginneAusgehendesQso gives the waiting state after this
 * station sends a packet. BewerteRx routes each frame: duplicates and own echoes change only
 * receive time and texts, and packets for this station or a broadcast open a receive state.
 * Control frames are decoded as OK/repeat replies and matched to the open sequence. States are
 * only copied with with-expressions or built anew, so the caller must keep the returned state for
 * the next call.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2DirektQsoPruefung
{
    /// <summary>
    /// The callsign is normalized (trimmed, upper case, empty for null or whitespace); there is no
    /// sequence, peer or checksum, so no reply can match this state.
    /// </summary>
    public static Fb2DirektQsoZustand KeinQso(string eigeneStation)
    {
        var station = Normalisiere(eigeneStation);
        return new Fb2DirektQsoZustand(
            Fb2DirektQsoPhase.KeinQso,
            Sequenznummer: null,
            EigeneStation: station,
            Gegenstation: string.Empty,
            Modus: null,
            NutzdatenPruefsumme: null,
            GesendetAm: null,
            LetzterRxAm: null,
            ErwarteteAntwort: "keine Antwort erwartet",
            LetzteRxKlasse: "kein RX",
            Abgeschlossen: false,
            WiederholungNoetig: false,
            Kurzstatus: "QSO: kein aktiver FB2-Direktauftrag.",
            Detail: "Nachricht schreiben, Ziel wählen und in die Warteschlange legen.");
    }

    /// <summary>
    /// Setting GesendetAm marks the state as outgoing; BewertePaket relies on it being null to tell
    /// a received open sequence from one this station sent. The checksum prints as four hex digits,
    /// e.g. 0x1A2B gives "1A2B".
    /// </summary>
    public static Fb2DirektQsoZustand BeginneAusgehendesQso(Fb2Rahmen paketRahmen, DateTimeOffset gesendetAm)
    {
        if (paketRahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            throw new ArgumentException("Ein FB2-Direkt-QSO kann nur mit einem Paketrahmen beginnen.", nameof(paketRahmen));
        }

        var station = Normalisiere(paketRahmen.Kopf.Absender);
        var gegenstation = Normalisiere(paketRahmen.Kopf.Empfaenger);
        var modus = Fb2ModusKatalog.Hole(paketRahmen.Kopf.Modus);
        return new Fb2DirektQsoZustand(
            Fb2DirektQsoPhase.WartetAufAntwort,
            paketRahmen.Kopf.Sequenznummer,
            station,
            gegenstation,
            paketRahmen.Kopf.Modus,
            paketRahmen.Kopf.NutzdatenPruefsumme,
            gesendetAm,
            null,
            $"OK oder Wiederholen von {gegenstation}",
            "TX",
            false,
            false,
            $"QSO: Sequenz {paketRahmen.Kopf.Sequenznummer} an {gegenstation} wartet auf Antwort.",
            $"{modus.AnzeigeName}, Nutzdaten-CRC {paketRahmen.Kopf.NutzdatenPruefsumme:X4}.");
    }

    /// <summary>
    /// A null state counts as idle, and a missing receive time falls back to the current UTC time.
    /// </summary>
    public static Fb2DirektRxBewertung BewerteRx(
        Fb2DirektQsoZustand zustand,
        Fb2Rahmen rahmen,
        string eigeneStation,
        bool istDuplikat = false,
        DateTimeOffset? empfangenAm = null)
    {
        var basis = zustand ?? KeinQso(eigeneStation);
        var jetzt = empfangenAm ?? DateTimeOffset.UtcNow;
        // The duplicate check runs before the kind switch, so a repeated frame never changes
        // phase, sequence or peer, and all three flags of the result are false.
        if (istDuplikat)
        {
            var duplikat = basis with
            {
                LetzterRxAm = jetzt,
                LetzteRxKlasse = "Duplikat",
                Kurzstatus = $"RX: Duplikat Sequenz {rahmen.Kopf.Sequenznummer} übersprungen.",
                Detail = "Der Rahmen wurde bereits übernommen; der QSO-Zustand bleibt unverändert."
            };
            return new Fb2DirektRxBewertung(Fb2DirektRxKategorie.Duplikat, duplikat, false, false, false, duplikat.Kurzstatus, duplikat.Detail);
        }

        // Packets and control frames each have their own evaluation; any other frame kind is only
        // recorded as observed.
        return rahmen.Kopf.Art switch
        {
            Fb2RahmenArt.Paket => BewertePaket(basis, rahmen, eigeneStation, jetzt),
            Fb2RahmenArt.Steuerung => BewerteSteuerung(basis, rahmen, eigeneStation, jetzt),
            _ => BeobachteFremdrahmen(basis, rahmen, jetzt)
        };
    }

    /// <summary>
    /// Empty or whitespace error text is replaced by a default message; otherwise it is trimmed.
    /// The phase becomes Verworfen, but sequence, peer and checksum stay, so a later matching reply
    /// can still be checked against them.
    /// </summary>
    public static Fb2DirektRxBewertung BewerteFehler(
        Fb2DirektQsoZustand zustand,
        string eigeneStation,
        string fehler,
        DateTimeOffset? empfangenAm = null)
    {
        var basis = zustand ?? KeinQso(eigeneStation);
        var detail = string.IsNullOrWhiteSpace(fehler)
            ? "Der FB2-Rahmen war nicht vollständig dekodierbar."
            : fehler.Trim();
        var verworfen = basis with
        {
            Phase = Fb2DirektQsoPhase.Verworfen,
            LetzterRxAm = empfangenAm ?? DateTimeOffset.UtcNow,
            LetzteRxKlasse = "beschädigt",
            Kurzstatus = "RX: beschädigter FB2-Rahmen verworfen.",
            Detail = detail
        };
        return new Fb2DirektRxBewertung(
            Fb2DirektRxKategorie.Beschaedigt,
            verworfen,
            false,
            false,
            false,
            verworfen.Kurzstatus,
            verworfen.Detail);
    }

    /// <summary>
    /// Checks run in a fixed order: own echo, then wrong target, then older sequence from the
    /// current peer; anything left opens a new receive state.
    /// </summary>
    private static Fb2DirektRxBewertung BewertePaket(
        Fb2DirektQsoZustand basis,
        Fb2Rahmen rahmen,
        string eigeneStation,
        DateTimeOffset jetzt)
    {
        var station = Normalisiere(eigeneStation);
        var absender = Normalisiere(rahmen.Kopf.Absender);
        var empfaenger = Normalisiere(rahmen.Kopf.Empfaenger);
        // This check comes first so that a broadcast this station sent and then heard back is not
        // taken as an incoming message.
        if (absender.Equals(station, StringComparison.OrdinalIgnoreCase))
        {
            var echo = basis with
            {
                LetzterRxAm = jetzt,
                LetzteRxKlasse = "eigenes Echo",
                Kurzstatus = $"RX: eigenes Echo Sequenz {rahmen.Kopf.Sequenznummer}.",
                Detail = "Eigene Aussendung wurde gehört; keine Antwort vorbereiten."
            };
            return new Fb2DirektRxBewertung(Fb2DirektRxKategorie.EigenesEcho, echo, false, false, false, echo.Kurzstatus, echo.Detail);
        }

        // Targets other than this station, "ALLE" or "CQ" are only observed; the phase becomes
        // Beobachtet while sequence and peer stay.
        if (!IstAnStationOderRundruf(empfaenger, station))
        {
            var falsch = basis with
            {
                Phase = Fb2DirektQsoPhase.Beobachtet,
                LetzterRxAm = jetzt,
                LetzteRxKlasse = "falsches Ziel",
                Kurzstatus = $"RX: FB2-Paket für {empfaenger} beobachtet.",
                Detail = $"{absender} → {empfaenger}; diese Station antwortet nicht."
            };
            return new Fb2DirektRxBewertung(Fb2DirektRxKategorie.FalschesZiel, falsch, false, false, false, falsch.Kurzstatus, falsch.Detail);
        }

        // Only an older sequence from the current peer, when the open sequence was received from
        // that peer, is ignored; the same number from another
        // station, or a higher one, starts a new reception. The comparison is a plain ushort
        // comparison with no wrap-around handling.
        if (basis.Sequenznummer is ushort offeneSequenz
            && basis.GesendetAm is null
            && rahmen.Kopf.Sequenznummer < offeneSequenz
            && absender.Equals(basis.Gegenstation, StringComparison.OrdinalIgnoreCase))
        {
            var alt = basis with
            {
                LetzterRxAm = jetzt,
                LetzteRxKlasse = "alte Sequenz",
                Kurzstatus = $"RX: alte FB2-Sequenz {rahmen.Kopf.Sequenznummer} von {absender}.",
                Detail = $"Aktuell erwartet: Sequenz {offeneSequenz}; alter Rahmen nur protokolliert."
            };
            return new Fb2DirektRxBewertung(Fb2DirektRxKategorie.AlteSequenz, alt, false, false, false, alt.Kurzstatus, alt.Detail);
        }

        // The whole state is replaced instead of copied, so any earlier open exchange, including
        // one waiting for a reply, is dropped. The sender becomes the peer, and a null GesendetAm
        // marks the sequence as received rather than sent.
        var gewechselt = new Fb2DirektQsoZustand(
            Fb2DirektQsoPhase.NutzdatenEmpfangen,
            rahmen.Kopf.Sequenznummer,
            station,
            absender,
            rahmen.Kopf.Modus,
            rahmen.Kopf.NutzdatenPruefsumme,
            null,
            jetzt,
            $"OK oder Wiederholen an {absender}",
            "Nutzdaten",
            false,
            false,
            $"RX: Nachricht von {absender} empfangen.",
            $"Sequenz {rahmen.Kopf.Sequenznummer}, Ziel {empfaenger}, Nutzdaten-CRC {rahmen.Kopf.NutzdatenPruefsumme:X4}.");
        // The first flag is always set here, and the second is set for direct or "ALLE" traffic
        // but not for "CQ": a packet to "CQ" gives false, one to this station's callsign gives
        // true.
        return new Fb2DirektRxBewertung(
            Fb2DirektRxKategorie.Nutzdaten,
            gewechselt,
            true,
            !empfaenger.Equals("CQ", StringComparison.OrdinalIgnoreCase),
            false,
            gewechselt.Kurzstatus,
            gewechselt.Detail);
    }

    /// <summary>
    /// A control frame that does not decode as a reply, or decodes to null content, is handed to
    /// BewerteFehler with the decoder's error text, so the state becomes Verworfen.
    /// </summary>
    private static Fb2DirektRxBewertung BewerteSteuerung(
        Fb2DirektQsoZustand basis,
        Fb2Rahmen rahmen,
        string eigeneStation,
        DateTimeOffset jetzt)
    {
        if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(rahmen, out var inhalt, out var fehler)
            || inhalt is null)
        {
            return BewerteFehler(basis, eigeneStation, fehler, jetzt);
        }

        var station = Normalisiere(eigeneStation);
        // Four conditions must all hold. The frame must go to this station or a broadcast, and the
        // reply's sequence must equal the open one. The reply must name this station as original
        // sender and the current peer as original receiver. Its payload checksum must match,
        // unless none is stored. Example: after sending sequence 7 from DL1 to DL2, only a reply
        // naming 7 and DL1>DL2 matches.
        var zielStimmt = IstAnStationOderRundruf(rahmen.Kopf.Empfaenger, station);
        var sequenzStimmt = basis.Sequenznummer is ushort offeneSequenz && offeneSequenz == inhalt.Sequenznummer;
        var richtungStimmt = Normalisiere(inhalt.OriginalAbsender).Equals(station, StringComparison.OrdinalIgnoreCase)
                             && Normalisiere(inhalt.OriginalEmpfaenger).Equals(Normalisiere(basis.Gegenstation), StringComparison.OrdinalIgnoreCase);
        var nutzdatenStimmen = basis.NutzdatenPruefsumme is null || basis.NutzdatenPruefsumme == inhalt.NutzdatenPruefsumme;
        if (!zielStimmt || !sequenzStimmt || !richtungStimmt || !nutzdatenStimmen)
        {
            // A sequence mismatch is classed as an old sequence, and every other mismatch as a
            // foreign exchange. In the idle state the sequence is null, so any reply ends up as
            // AlteSequenz.
            var kategorie = sequenzStimmt ? Fb2DirektRxKategorie.FremdesQso : Fb2DirektRxKategorie.AlteSequenz;
            var nicht = basis with
            {
                Phase = Fb2DirektQsoPhase.Beobachtet,
                LetzterRxAm = jetzt,
                LetzteRxKlasse = kategorie == Fb2DirektRxKategorie.AlteSequenz ? "alte Sequenz" : "fremdes QSO",
                Kurzstatus = $"RX: Antwort Sequenz {inhalt.Sequenznummer} passt nicht zum offenen QSO.",
                Detail = $"Ziel {(zielStimmt ? "OK" : "falsch")}, Sequenz {(sequenzStimmt ? "OK" : "abweichend")}, Richtung {(richtungStimmt ? "OK" : "abweichend")}, CRC {(nutzdatenStimmen ? "OK" : "abweichend")}."
            };
            return new Fb2DirektRxBewertung(kategorie, nicht, false, false, false, nicht.Kurzstatus, nicht.Detail);
        }

        // Any reply kind other than Ack is treated as a repeat request, so Abgeschlossen and
        // WiederholungNoetig are always opposites here.
        var ok = inhalt.Art == Fb2MvpRueckmeldungArt.Ack;
        var abgeschlossen = basis with
        {
            Phase = ok ? Fb2DirektQsoPhase.Bestaetigt : Fb2DirektQsoPhase.WiederholungNoetig,
            LetzterRxAm = jetzt,
            LetzteRxKlasse = ok ? "OK" : "Wiederholen",
            Abgeschlossen = ok,
            WiederholungNoetig = !ok,
            Kurzstatus = ok ? $"QSO: Sequenz {inhalt.Sequenznummer} abgeschlossen." : $"QSO: Sequenz {inhalt.Sequenznummer} braucht Wiederholung.",
            Detail = ok
                ? $"OK von {rahmen.Kopf.Absender}, Nutzdaten-CRC {inhalt.NutzdatenPruefsumme:X4}."
                : $"Wiederholen von {rahmen.Kopf.Absender}, Nutzdaten-CRC {inhalt.NutzdatenPruefsumme:X4}; Wiederholung wird automatisch vorgemerkt."
        };
        // The first flag is set for both OK and repeat; the third flag is set only when a repeat
        // is needed.
        return new Fb2DirektRxBewertung(
            ok ? Fb2DirektRxKategorie.Ok : Fb2DirektRxKategorie.Wiederholen,
            abgeschlossen,
            true,
            false,
            !ok,
            abgeschlossen.Kurzstatus,
            abgeschlossen.Detail);
    }

    /// <summary>
    /// Used for every frame kind other than packet and control. The kind's enum name appears in the
    /// status text, and the category is always FremdesQso.
    /// </summary>
    private static Fb2DirektRxBewertung BeobachteFremdrahmen(
        Fb2DirektQsoZustand basis,
        Fb2Rahmen rahmen,
        DateTimeOffset jetzt)
    {
        var zustand = basis with
        {
            Phase = Fb2DirektQsoPhase.Beobachtet,
            LetzterRxAm = jetzt,
            LetzteRxKlasse = "beobachtet",
            Kurzstatus = $"RX: FB2-{rahmen.Kopf.Art} beobachtet.",
            Detail = $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, Sequenz {rahmen.Kopf.Sequenznummer}."
        };
        return new Fb2DirektRxBewertung(Fb2DirektRxKategorie.FremdesQso, zustand, false, false, false, zustand.Kurzstatus, zustand.Detail);
    }

    /// <summary>
    /// Both sides are normalized first, so " dl1abc " matches "DL1ABC"; "ALLE" and "CQ" count as
    /// broadcasts for every station.
    /// </summary>
    private static bool IstAnStationOderRundruf(string empfaenger, string eigeneStation)
    {
        var ziel = Normalisiere(empfaenger);
        var station = Normalisiere(eigeneStation);
        return ziel.Equals(station, StringComparison.OrdinalIgnoreCase)
               || ziel.Equals("ALLE", StringComparison.OrdinalIgnoreCase)
               || ziel.Equals("CQ", StringComparison.OrdinalIgnoreCase);
    }

    private static string Normalisiere(string rufzeichen)
    {
        return string.IsNullOrWhiteSpace(rufzeichen) ? string.Empty : rufzeichen.Trim().ToUpperInvariant();
    }
}
