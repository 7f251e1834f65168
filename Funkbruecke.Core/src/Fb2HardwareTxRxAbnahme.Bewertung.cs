/*
 * Evaluates a recorded FB2 hardware TX/RX test run and turns it into a pass, repeat or blocked
 * verdict. Bewerte builds five numbered check points: hardware path readiness, automatic TX, the
 * match between sent and received packet frame, the counterstation reply, and RX resuming after
 * TX. PaketrahmenPassen and BewerteRueckmeldung compare frame header fields, with callsigns
 * normalised by Normalisiere. Punkt turns each check into status OK, Warnung or Sperre. The first
 * Sperre, and otherwise the first Warnung, decides the status text and the next action.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>Ergebnis der Hardware-TX/RX-Abnahme fuer FB2.</summary>
public sealed record Fb2HardwareTxRxAbnahmeErgebnis(
    bool IstBestanden,
    bool BrauchtWiederholung,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2HardwareTxRxAbnahmePunkt> Punkte);

/// <summary>Bewertet FB2 gegen FT-991A-Hardwarepfad und Gegenstation.</summary>
public static class Fb2HardwareTxRxAbnahme
{
    /// <summary>Prueft TX, RX, Paketrahmen-CRC, Rueckmeldung und RX nach TX.</summary>
    public static Fb2HardwareTxRxAbnahmeErgebnis Bewerte(Fb2HardwareTxRxAbnahmeLage lage)
    {
        // A missing situation or hardware path throws, while missing frames are only reported as a
        // Sperre further down.
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.Hardwarepfad);

        var paketrahmenPasst = PaketrahmenPassen(lage.GesendeterPaketrahmen, lage.EmpfangenerPaketrahmen, out var paketDetail);
        var rueckmeldung = BewerteRueckmeldung(lage.GesendeterPaketrahmen, lage.EmpfangeneRueckmeldung);
        // Both flags must hold: audio output alone, with PTT not confirmed as purely automatic,
        // still blocks point 02.
        var automatischerTx = lage.AudioTxAusgegeben && lage.PttNurAutomatischGefuehrt;
        var txDetail = automatischerTx
            ? "Audio-TX wurde ausgegeben, PTT lief nur über die Sendeautomatik."
            : lage.AudioTxAusgegeben
                ? "Audio-TX wurde ausgegeben, aber die PTT-Führung ist noch nicht als rein automatisch bestätigt."
                : "Audio-TX wurde noch nicht ausgegeben.";
        var rxDetail = lage.RxNachTxWiederAktiv
            ? "Audio-RX, Kanalwache und Horchfenster sind nach TX wieder aktiv."
            : "Audio-RX, Kanalwache oder Horchfenster sind nach TX noch nicht wieder aktiv.";

        // The array order matters because FirstOrDefault below reports the earliest failing point.
        // A broken hardware path therefore hides every later problem in the status and next
        // action.
        var punkte = new[]
        {
            Punkt("01", "FT-991A-Hardwarepfad", lage.Hardwarepfad.IstBereit, lage.Hardwarepfad.Detail,
                lage.Hardwarepfad.NaechsteAktion),
            Punkt("02", "Automatischer TX", automatischerTx, txDetail,
                "Audioausgabe, CAT-PTT und manuelle PTT-Lage prüfen."),
            Punkt("03", "Gegenstations-RX", paketrahmenPasst, paketDetail,
                "Empfangenen Paketrahmen gegen Sequenz, Richtung, Modus und CRC des TX prüfen."),
            Punkt("04", "Rückmeldung", rueckmeldung.IstPassend, rueckmeldung.Detail, rueckmeldung.NaechsteAktion,
                rueckmeldung.BrauchtWiederholung ? "Warnung" : null),
            Punkt("05", "RX nach TX", lage.RxNachTxWiederAktiv, rxDetail,
                "RX nach TX automatisch wieder starten und Horchfenster prüfen.")
        };

        // Punkt only produces the statuses "OK", "Warnung" and "Sperre", and they are compared
        // here with exact strings.
        var erstesProblem = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var erstesWarnung = punkte.FirstOrDefault(punkt => punkt.Status == "Warnung");
        // A Nack already makes point 04 a Warnung. Requiring Ack here also keeps any other
        // matching reply kind from passing.
        var bestanden = erstesProblem is null && erstesWarnung is null
            && rueckmeldung.Art == Fb2MvpRueckmeldungArt.Ack;
        // A Sperre outranks a Warnung, so a run whose only issue is a matching Nack reads "braucht
        // Wiederholung".
        var status = bestanden
            ? "FB2-Hardware-TX/RX-Abnahme bestanden."
            : erstesProblem is not null
                ? "FB2-Hardware-TX/RX-Abnahme gesperrt: " + erstesProblem.Bereich + "."
                : "FB2-Hardware-TX/RX-Abnahme braucht Wiederholung.";
        var detail = ErzeugeDetail(lage, rueckmeldung);
        // The next action comes from the first blocking point, then from the first warning, and
        // otherwise falls back to saving the acceptance record.
        var naechsteAktion = erstesProblem?.NaechsteAktion
            ?? erstesWarnung?.NaechsteAktion
            ?? "Abnahmeprotokoll sichern und Feldnachweis aus dem bestätigten QSO ableiten.";

        // BrauchtWiederholung comes straight from the reply verdict and is true only for a
        // matching Nack, independent of the other points.
        return new Fb2HardwareTxRxAbnahmeErgebnis(
            bestanden,
            rueckmeldung.BrauchtWiederholung,
            status,
            detail,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// The checks run in order (sent frame present, received frame present, both of kind Paket,
    /// header fields equal), and every path assigns the out detail.
    /// </summary>
    private static bool PaketrahmenPassen(Fb2Rahmen? gesendet, Fb2Rahmen? empfangen, out string detail)
    {
        if (gesendet is null)
        {
            detail = "Sperre: Gesendeter FB2-Paketrahmen fehlt.";
            return false;
        }
        if (empfangen is null)
        {
            detail = "Sperre: Gegenstation hat keinen FB2-Paketrahmen gemeldet.";
            return false;
        }
        // Both frames must be packet frames, so comparing a control frame against a packet is
        // blocked before any field comparison.
        if (gesendet.Kopf.Art != Fb2RahmenArt.Paket || empfangen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            detail = "Sperre: TX und RX müssen FB2-Paketrahmen sein.";
            return false;
        }

        // All six header fields must agree. Sequence, mode and both CRCs are compared exactly,
        // while callsigns ignore case and surrounding spaces, so " dl1abc" matches "DL1ABC".
        var passt = gesendet.Kopf.Sequenznummer == empfangen.Kopf.Sequenznummer
            && gesendet.Kopf.Modus == empfangen.Kopf.Modus
            && Normalisiere(gesendet.Kopf.Absender) == Normalisiere(empfangen.Kopf.Absender)
            && Normalisiere(gesendet.Kopf.Empfaenger) == Normalisiere(empfangen.Kopf.Empfaenger)
            && gesendet.Kopf.KopfPruefsumme == empfangen.Kopf.KopfPruefsumme
            && gesendet.Kopf.NutzdatenPruefsumme == empfangen.Kopf.NutzdatenPruefsumme;
        var modus = Fb2ModusKatalog.Hole(gesendet.Kopf.Modus).Kurzname;
        // X4 prints the CRCs as at least four uppercase hex digits, so a checksum of 0x2B appears
        // as "002B".
        detail = passt
            ? $"Paketrahmen passt: Sequenz {gesendet.Kopf.Sequenznummer}, {gesendet.Kopf.Absender} -> {gesendet.Kopf.Empfaenger}, {modus}, Kopf-CRC {gesendet.Kopf.KopfPruefsumme:X4}, Nutzdaten-CRC {gesendet.Kopf.NutzdatenPruefsumme:X4}."
            : "Sperre: Gegenstations-RX passt nicht zu Sequenz, Richtung, Modus oder CRC des TX.";
        return passt;
    }

    /// <summary>
    /// Checks run in order: packet present, reply present, reply decodable, then reference match,
    /// and only after that the reply kind. Art stays null until a reply has been decoded.
    /// </summary>
    private static RueckmeldeBewertung BewerteRueckmeldung(Fb2Rahmen? paket, Fb2Rahmen? rueckmeldung)
    {
        if (paket is null)
        {
            return new RueckmeldeBewertung(
                IstPassend: false,
                BrauchtWiederholung: false,
                Art: null,
                Detail: "Sperre: Ohne Paketrahmen kann keine Rückmeldung zugeordnet werden.",
                NaechsteAktion: "Paketrahmen zuerst sichern.");
        }
        if (rueckmeldung is null)
        {
            return new RueckmeldeBewertung(
                IstPassend: false,
                BrauchtWiederholung: false,
                Art: null,
                Detail: "Sperre: Rückmeldung der Gegenstation fehlt.",
                NaechsteAktion: "RX weiterlaufen lassen und OK/Wiederholen abwarten.");
        }

        // A failed decode or a null content both block, and the decoder's reason is appended to
        // the detail.
        if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(rueckmeldung, out var inhalt, out var warum)
            || inhalt is null)
        {
            return new RueckmeldeBewertung(
                IstPassend: false,
                BrauchtWiederholung: false,
                Art: null,
                Detail: "Sperre: Rückmeldung ist nicht dekodierbar: " + warum,
                NaechsteAktion: "Steuerrahmen neu empfangen oder Gegenstation prüfen.");
        }

        // The reply quotes the original sender and recipient of the packet, so they are compared
        // with the packet header and not swapped.
        var richtungPasst = Normalisiere(inhalt.OriginalAbsender) == Normalisiere(paket.Kopf.Absender)
            && Normalisiere(inhalt.OriginalEmpfaenger) == Normalisiere(paket.Kopf.Empfaenger);
        var bezugPasst = inhalt.Sequenznummer == paket.Kopf.Sequenznummer
            && inhalt.KopfPruefsumme == paket.Kopf.KopfPruefsumme
            && inhalt.NutzdatenPruefsumme == paket.Kopf.NutzdatenPruefsumme;
        if (!richtungPasst || !bezugPasst)
        {
            return new RueckmeldeBewertung(
                IstPassend: false,
                BrauchtWiederholung: false,
                Art: inhalt.Art,
                Detail: "Sperre: Rückmeldung passt nicht zu Sequenz, Richtung oder CRC des gesendeten Pakets.",
                NaechsteAktion: "Passende Rückmeldung abwarten.");
        }

        // A matching Nack counts as fitting but requests repetition. Bewerte turns this into
        // status "Warnung" at point 04 instead of "OK".
        if (inhalt.Art == Fb2MvpRueckmeldungArt.Nack)
        {
            return new RueckmeldeBewertung(
                IstPassend: true,
                BrauchtWiederholung: true,
                Art: inhalt.Art,
                Detail: $"Wiederholen für Sequenz {inhalt.Sequenznummer}; Bezug und CRC passen.",
                NaechsteAktion: "Denselben Rahmen über die Warteschlange erneut senden.");
        }

        // Any other matching kind is described as OK here. Bewerte still requires Ack before the
        // run can pass.
        return new RueckmeldeBewertung(
            IstPassend: true,
            BrauchtWiederholung: false,
            Art: inhalt.Art,
            Detail: $"OK für Sequenz {inhalt.Sequenznummer}; Bezug und CRC passen.",
            NaechsteAktion: "Abnahmeprotokoll und Feldnachweis sichern.");
    }

    /// <summary>
    /// If ok, the status is statusWennOk or "OK". Otherwise it is "Sperre", and the prefix is added
    /// only once: "Sperre: X" stays unchanged, while "Pfad fehlt" becomes "Sperre: Pfad fehlt".
    /// </summary>
    private static Fb2HardwareTxRxAbnahmePunkt Punkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion,
        string? statusWennOk = null)
        => ok
            ? new Fb2HardwareTxRxAbnahmePunkt(nummer, bereich, statusWennOk ?? "OK", nachweis, naechsteAktion)
            : new Fb2HardwareTxRxAbnahmePunkt(
                nummer,
                bereich,
                "Sperre",
                nachweis.StartsWith("Sperre:", StringComparison.Ordinal) ? nachweis : "Sperre: " + nachweis,
                naechsteAktion);

    private static string ErzeugeDetail(Fb2HardwareTxRxAbnahmeLage lage, RueckmeldeBewertung rueckmeldung)
    {
        // Missing timestamps print as "offen". Present ones use 24-hour HH:mm:ss.
        var tx = lage.TxZeitpunkt.HasValue ? $"TX {lage.TxZeitpunkt:HH:mm:ss}" : "TX-Zeit offen";
        var rx = lage.RxZeitpunkt.HasValue ? $"RX {lage.RxZeitpunkt:HH:mm:ss}" : "RX-Zeit offen";
        // Every decoded kind other than Ack, including a decoded reply that did not match, is
        // labelled "Wiederholen". Only an undecoded or absent reply reads "ohne Rückmeldung".
        var rueckkanal = rueckmeldung.Art.HasValue
            ? rueckmeldung.Art == Fb2MvpRueckmeldungArt.Ack ? "OK" : "Wiederholen"
            : "ohne Rückmeldung";
        return $"{tx}, {rx}, Rückmeldung {rueckkanal}. {rueckmeldung.Detail}";
    }

    /// <summary>
    /// A null text becomes empty, so null, "" and whitespace-only callsigns compare as equal.
    /// </summary>
    private static string Normalisiere(string? text)
        => (text ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>
    /// This record carries the reply verdict internally. Art is null exactly when no reply could be
    /// decoded.
    /// </summary>
    private sealed record RueckmeldeBewertung(
        bool IstPassend,
        bool BrauchtWiederholung,
        Fb2MvpRueckmeldungArt? Art,
        string Detail,
        string NaechsteAktion);
}
