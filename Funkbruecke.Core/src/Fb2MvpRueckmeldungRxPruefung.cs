/*
 * Evaluates a received FB2 control frame that should carry an MVP ACK or NACK, and turns it into a
 * result with a status, a summary, a next action and six numbered check points. Bewerte decodes
 * the frame payload once through VersucheDekodierenRueckmeldung. It then passes the same decoded
 * content, or null, to six check methods in a fixed order, 01 to 06, and each one returns a point
 * with status OK, Offen or Sperre. The counts of those statuses decide the overall status, and
 * BestimmeNaechsteAktion picks the action of the first relevant point. The class keeps no state
 * between calls.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2MvpRueckmeldungRxPruefung
{
    /// <summary>
    /// Runs the whole evaluation. The decoder's error text is dropped here because point 01 reports
    /// an undecodable frame as its own Sperre.
    /// </summary>
    public static Fb2MvpRueckmeldungRxErgebnis Bewerte(
        Fb2MvpRueckmeldungRxVoraussetzungen voraussetzungen)
    {
        // Decoding happens once so that all six checks see the same content. Null covers three
        // cases: no frame, a frame of another kind, or an unreadable payload. Only point 01 tells
        // these cases apart, by also looking at EmpfangenerSteuerrahmen.
        Fb2MvpRueckmeldungInhalt? inhalt = VersucheDekodierenRueckmeldung(
            voraussetzungen.EmpfangenerSteuerrahmen,
            out Fb2MvpRueckmeldungInhalt decodierterInhalt,
            out _)
                ? decodierterInhalt
                : null;

        // The list order is the Nummer order 01 to 06. It is also the order in which
        // BestimmeNaechsteAktion searches for the first Sperre or open point.
        List<Fb2MvpBetriebsfreigabePunkt> punkte =
        [
            BewerteSteuerrahmen(voraussetzungen, inhalt),
            BewerteTyp(voraussetzungen, inhalt),
            BewerteSequenz(voraussetzungen, inhalt),
            BewerteRichtung(voraussetzungen, inhalt),
            BewerteModusUndCrc(voraussetzungen, inhalt),
            BewerteTxSicherheitUndAutomatik(voraussetzungen, inhalt)
        ];

        // Only Sperre points that are also marked blocking count as locks. The Offen and Warnung
        // counts below take every point, blocking or not.
        int anzahlGesperrt = punkte.Count(punkt =>
            punkt.Blockierend && IstSperre(punkt.Status));
        int anzahlWarnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        int anzahlOffen = punkte.Count(punkt => IstOffen(punkt.Status));
        int anzahlOk = punkte.Count(punkt => IstOk(punkt.Status));
        // ok requires every one of the six points to be OK. Example: no frame received and no TX
        // problem gives points 01 to 05 Offen and 06 OK, so ok is false with 1/6 OK and 5 offen.
        bool ok = inhalt is not null &&
                   anzahlGesperrt == 0 &&
                   anzahlWarnungen == 0 &&
                   anzahlOffen == 0 &&
                   anzahlOk == punkte.Count;

        // Any blocking Sperre outranks everything else. Without one, the result is either
        // zugeordnet or offen, so a set of only Offen and OK points reads offen.
        string status = anzahlGesperrt > 0
            ? "gesperrt"
            : ok
                ? "zugeordnet"
                : "offen";

        // Without decoded content the kind is unknown, so the generic label ACK/NACK is used.
        string art = inhalt is not null
            ? FormatiereRueckmeldung(inhalt.Art)
            : "ACK/NACK";

        // The zugeordnet text can read inhalt because ok already required it to be non-null. The
        // open text always names ACK/NACK and never uses art.
        string zusammenfassung = status switch
        {
            "zugeordnet" =>
                $"FB2-MVP-{art}-RX zugeordnet: Steuerrahmen passt zu Sequenz " +
                $"{inhalt?.Sequenznummer}, Richtung, Modus und CRC-Bezug; " +
                "automatische Antwort bleibt gesperrt.",
            "gesperrt" =>
                $"FB2-MVP-{art}-RX gesperrt: {anzahlOk}/{punkte.Count} OK, " +
                $"{anzahlOffen} offen, {anzahlWarnungen} Warnung(en), " +
                $"{anzahlGesperrt} Sperre(n).",
            _ =>
                $"FB2-MVP-ACK/NACK-RX offen: {anzahlOk}/{punkte.Count} OK, " +
                $"{anzahlOffen} offen, {anzahlWarnungen} Warnung(en), " +
                $"{anzahlGesperrt} Sperre(n)."
        };

        // The action comes from the points themselves, so the status decides it only when no point
        // is Sperre, Offen or Warnung.
        string naechsteAktion = BestimmeNaechsteAktion(
            status,
            punkte,
            art);

        // AutomatischeAntwortBleibtGesperrt is true on every result, whatever the checks found.
        // RueckmeldungArt and the content stay null when decoding failed.
        return new Fb2MvpRueckmeldungRxErgebnis(
            Status: status,
            Kurzfassung: zusammenfassung,
            NaechsteAktion: naechsteAktion,
            RueckmeldungZugeordnet: ok,
            AutomatischeAntwortBleibtGesperrt: true,
            RueckmeldungArt: inhalt?.Art,
            inhalt,
            Punkte: punkte);
    }

    /// <summary>
    /// Follows the Try pattern: on false, inhalt is null despite its type and fehler holds a German
    /// reason; on true, fehler is empty. The expected UTF-8 payload looks like
    /// FB2-MVP-ACK|SEQ=42|ORIG=AAA&gt;BBB|MODUS=X|KOPFCRC=1A2B|NUTZCRC=00FF|STATUS=ok|AUTOMATIK=gesperrt.
    /// </summary>
    public static bool VersucheDekodierenRueckmeldung(
        Fb2Rahmen? rahmen,
        out Fb2MvpRueckmeldungInhalt inhalt,
        out string fehler)
    {
        inhalt = null!;
        fehler = string.Empty;

        // A missing frame only ends decoding here; point 01 reports it as Offen.
        if (rahmen is null)
        {
            fehler = "Kein FB2-Steuerrahmen vorhanden.";
            return false;
        }

        // Only control frames are parsed. Frames of any other kind are rejected before their
        // payload is read.
        if (rahmen.Kopf.Art != Fb2RahmenArt.Steuerung)
        {
            fehler =
                $"Rahmenart {rahmen.Kopf.Art} ist kein FB2-Steuerrahmen.";
            return false;
        }

        // The bytes are read as UTF-8 and split on '|'; each part is trimmed and empty parts are
        // dropped, so 'FB2-MVP-ACK||SEQ=1 |' yields two parts.
        string text = System.Text.Encoding.UTF8.GetString(rahmen.Nutzdaten);
        string[] teile = text.Split(
            '|',
            StringSplitOptions.RemoveEmptyEntries |
            StringSplitOptions.TrimEntries);

        // Reached for an empty payload or one made only of separators and whitespace.
        if (teile.Length == 0)
        {
            fehler = "Steuerrahmen enthält keine Nutzdaten.";
            return false;
        }

        // The marker must be the first part and is matched ignoring case. Any other text,
        // including the marker with extra characters attached, is rejected.
        Fb2MvpRueckmeldungArt? art = teile[0].ToUpperInvariant() switch
        {
            "FB2-MVP-ACK" => Fb2MvpRueckmeldungArt.Ack,
            "FB2-MVP-NACK" => Fb2MvpRueckmeldungArt.Nack,
            _ => null
        };

        if (!art.HasValue)
        {
            fehler = "Steuerrahmen ist keine FB2-MVP-ACK/NACK-Nutzlast: " +
                     teile[0] + ".";
            return false;
        }

        // Keys compare ignoring case, so seq=5 and SEQ=5 fill the same entry. When a key repeats,
        // the later part overwrites the earlier one.
        Dictionary<string, string> felder = new(
            StringComparer.OrdinalIgnoreCase);

        foreach (string teil in teile.Skip(1))
        {
            int trenner = teil.IndexOf('=');

            // Parts without '=' or starting with '=' are skipped. Only the first '=' splits, so
            // X=a=b stores a=b under X, and X= stores an empty value.
            if (trenner > 0)
            {
                felder[teil[..trenner].Trim()] =
                    teil[(trenner + 1)..].Trim();
            }
        }

        // SEQ is parsed as a decimal number in invariant culture and must fit a ushort (0 to
        // 65535). SEQ=70000, SEQ=2A or an empty value make the whole decode fail.
        if (!felder.TryGetValue("SEQ", out string? seqText) ||
            !ushort.TryParse(
                seqText,
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture,
                out ushort sequenz))
        {
            fehler = "ACK/NACK-Nutzlast enthält keine gültige SEQ-Angabe.";
            return false;
        }

        // ORIG is mandatory and must hold two plausible call signs separated by '>'.
        if (!felder.TryGetValue("ORIG", out string? origText) ||
            !VersucheOriginalRichtung(
                origText,
                out string originalAbsender,
                out string originalEmpfaenger))
        {
            fehler = "ACK/NACK-Nutzlast enthält keine gültige ORIG-Richtung.";
            return false;
        }

        // MODUS and STATUS are optional; missing ones become empty strings below. An empty MODUS
        // later skips the mode comparison in point 05.
        felder.TryGetValue("MODUS", out string? modusKurzname);
        felder.TryGetValue("STATUS", out string? status);

        // The CRC fields are optional hex. A missing, non-hex or too large value becomes null,
        // which makes BewerteModusUndCrc skip that comparison instead of blocking.
        ushort? kopfPruefsumme =
            LeseHexPruefsumme(felder, "KOPFCRC");

        ushort? nutzdatenPruefsumme =
            LeseHexPruefsumme(felder, "NUTZCRC");

        // Only an AUTOMATIK value equal to GESPERRT in any casing counts. A missing field or any
        // other value yields false, which point 06 turns into a Sperre.
        bool automatikGesperrt =
            felder.TryGetValue("AUTOMATIK", out string? automatik) &&
            automatik.Equals(
                "GESPERRT",
                StringComparison.OrdinalIgnoreCase);

        // Call signs, the mode short name and the status are stored trimmed and upper-case, so
        // later comparisons and messages all use one form.
        inhalt = new Fb2MvpRueckmeldungInhalt(
            Art: art.Value,
            Sequenznummer: sequenz,
            OriginalAbsender: NormalisiereRufzeichen(originalAbsender),
            OriginalEmpfaenger: NormalisiereRufzeichen(originalEmpfaenger),
            ModusKurzname: (modusKurzname ?? string.Empty)
                .Trim()
                .ToUpperInvariant(),
            KopfPruefsumme: kopfPruefsumme,
            NutzdatenPruefsumme: nutzdatenPruefsumme,
            Status: (status ?? string.Empty).Trim().ToUpperInvariant(),
            AutomatikGesperrt: automatikGesperrt);

        return true;
    }

    /// <summary>
    /// Point 01 separates the three cases that Bewerte's null content merges. Nothing received
    /// stays Offen and does not block. A frame of another kind, or a control frame with an
    /// unreadable payload, is a blocking Sperre.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteSteuerrahmen(
        Fb2MvpRueckmeldungRxVoraussetzungen voraussetzungen,
        Fb2MvpRueckmeldungInhalt? inhalt)
    {
        if (voraussetzungen.EmpfangenerSteuerrahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "01",
                Bereich: "Steuerrahmen",
                Status: "Offen",
                Bewertung: "Noch kein FB2-ACK/NACK-Steuerrahmen empfangen.",
                NaechsteAktion:
                "Gegenstation ACK/NACK-Steuerrahmen senden lassen oder " +
                "RX-Suche laufen lassen.",
                Blockierend: false);
        }

        if (voraussetzungen.EmpfangenerSteuerrahmen.Kopf.Art !=
            Fb2RahmenArt.Steuerung)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "01",
                Bereich: "Steuerrahmen",
                Status: "Sperre",
                Bewertung:
                    $"Letzter FB2-Rahmen ist " +
                    $"{voraussetzungen.EmpfangenerSteuerrahmen.Kopf.Art}, " +
                    "aber erwartet wird ein Steuerrahmen.",
                NaechsteAktion:
                "Auf einen FB2-ACK/NACK-Steuerrahmen warten.",
                Blockierend: true);
        }

        if (inhalt is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "01",
                Bereich: "Steuerrahmen",
                Status: "Sperre",
                Bewertung:
                    "Steuerrahmen enthält keine gültige FB2-MVP-ACK/NACK-" +
                    "Nutzlast.",
                NaechsteAktion:
                "Gegenstation auf aktuelle ACK/NACK-Vorschau prüfen.",
                Blockierend: true);
        }

        // Source and time only shape the message. A blank source or a missing timestamp never
        // changes the OK status.
        string quelle = string.IsNullOrWhiteSpace(
            voraussetzungen.EmpfangsQuelle)
            ? "unbekannte Quelle"
            : voraussetzungen.EmpfangsQuelle.Trim();

        // The timestamp is shown in local time, to the second.
        string zeit = voraussetzungen.Empfangszeitpunkt.HasValue
            ? $"empfangen {voraussetzungen.Empfangszeitpunkt.Value.ToLocalTime():HH:mm:ss}"
            : "Zeitpunkt unbekannt";

        return new Fb2MvpBetriebsfreigabePunkt(
            Nummer: "01",
            Bereich: "Steuerrahmen",
            Status: "OK",
            Bewertung: $"FB2-{FormatiereRueckmeldung(inhalt.Art)}-Steuerrahmen aus " +
                  $"{quelle}, {zeit}.",
            NaechsteAktion: "Typ, Sequenz und Richtung prüfen.",
            Blockierend: false);
    }

    /// <summary>
    /// Point 02 never blocks. It is OK whenever content was decoded, for ACK and NACK alike, and it
    /// reports the payload STATUS, or 'ohne Status' when that is blank.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteTyp(
        Fb2MvpRueckmeldungRxVoraussetzungen voraussetzungen,
        Fb2MvpRueckmeldungInhalt? inhalt)
    {
        if (inhalt is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "02",
                Bereich: "Typ",
                Status: "Offen",
                Bewertung: "Noch kein ACK/NACK-Typ auswertbar.",
                NaechsteAktion:
                "Gültigen FB2-MVP-ACK/NACK-Steuerrahmen empfangen.",
                Blockierend: false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            Nummer: "02",
            Bereich: "Typ",
            Status: "OK",
            Bewertung:
                $"{FormatiereRueckmeldung(inhalt.Art)} mit Status " +
                $"{(string.IsNullOrWhiteSpace(inhalt.Status) ? "ohne Status" : inhalt.Status)} erkannt.",
            NaechsteAktion: "Sequenzbezug prüfen.",
            Blockierend: false);
    }

    /// <summary>
    /// Point 03 first checks the payload SEQ against the frame header, then against the expected
    /// test packet number if one is given. Example: header 41 with SEQ=42 is a Sperre before the
    /// expectation is even read. Header and SEQ both 42 with expectation 42 is OK.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteSequenz(
        Fb2MvpRueckmeldungRxVoraussetzungen voraussetzungen,
        Fb2MvpRueckmeldungInhalt? inhalt)
    {
        if (inhalt is null || voraussetzungen.EmpfangenerSteuerrahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "03",
                Bereich: "Sequenz",
                Status: "Offen",
                Bewertung: "Noch keine ACK/NACK-Sequenz auswertbar.",
                NaechsteAktion: "Steuerrahmen empfangen.",
                Blockierend: false);
        }

        if (inhalt.Sequenznummer !=
            voraussetzungen.EmpfangenerSteuerrahmen.Kopf.Sequenznummer)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "03",
                Bereich: "Sequenz",
                Status: "Sperre",
                Bewertung:
                    $"Payload-Sequenz {inhalt.Sequenznummer} passt nicht zur " +
                    $"Rahmen-Sequenz " +
                    $"{voraussetzungen.EmpfangenerSteuerrahmen.Kopf.Sequenznummer}.",
                NaechsteAktion:
                "ACK/NACK-Steuerrahmen verwerfen und erneut empfangen.",
                Blockierend: true);
        }

        // Without ErwarteteSequenznummer this check is skipped, and agreement between header and
        // payload is enough.
        if (voraussetzungen.ErwarteteSequenznummer.HasValue &&
            inhalt.Sequenznummer !=
                voraussetzungen.ErwarteteSequenznummer.Value)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "03",
                Bereich: "Sequenz",
                Status: "Sperre",
                Bewertung:
                    $"ACK/NACK-Sequenz {inhalt.Sequenznummer} passt nicht zum " +
                    $"erwarteten Testpaket " +
                    $"{voraussetzungen.ErwarteteSequenznummer.Value}.",
                NaechsteAktion:
                "Passenden ACK/NACK-Rahmen zur letzten Test-TX-Sequenz abwarten.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            Nummer: "03",
            Bereich: "Sequenz",
            Status: "OK",
            Bewertung: $"Sequenz {inhalt.Sequenznummer} passt zu Rahmen und Erwartung.",
            NaechsteAktion: "Richtung und CRC-Bezug prüfen.",
            Blockierend: false);
    }

    /// <summary>
    /// Point 04 first requires plausible call signs in the header, then applies one of two rules.
    /// With an expected packet frame, the reply must run exactly backwards and ORIG must repeat the
    /// packet's direction. Without one, the own station and the counterpart, when configured, must
    /// each appear on either side of the header.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteRichtung(
        Fb2MvpRueckmeldungRxVoraussetzungen voraussetzungen,
        Fb2MvpRueckmeldungInhalt? inhalt)
    {
        if (inhalt is null || voraussetzungen.EmpfangenerSteuerrahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "04",
                Bereich: "Richtung",
                Status: "Offen",
                Bewertung: "Noch keine ACK/NACK-Richtung auswertbar.",
                NaechsteAktion: "Steuerrahmen empfangen.",
                Blockierend: false);
        }

        Fb2Rahmenkopf kopf =
            voraussetzungen.EmpfangenerSteuerrahmen.Kopf;

        if (!IstRufzeichenPlausibel(kopf.Absender) ||
            !IstRufzeichenPlausibel(kopf.Empfaenger))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "04",
                Bereich: "Richtung",
                Status: "Sperre",
                Bewertung:
                    $"Unplausible Steuerrahmenrichtung: {kopf.Absender} → " +
                    $"{kopf.Empfaenger}.",
                NaechsteAktion: "Rufzeichenkonfiguration prüfen.",
                Blockierend: true);
        }

        // Example: the test packet went AAA → BBB. An ACK with header BBB → AAA and ORIG=AAA>BBB
        // passes. Header AAA → BBB fails the first check, and ORIG=BBB>AAA fails the second.
        if (voraussetzungen.ErwarteterPaketrahmen is not null)
        {
            Fb2Rahmenkopf paketKopf =
                voraussetzungen.ErwarteterPaketrahmen.Kopf;

            if (!IstGleichesRufzeichen(kopf.Absender, paketKopf.Empfaenger) ||
                !IstGleichesRufzeichen(kopf.Empfaenger, paketKopf.Absender))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    Nummer: "04",
                    Bereich: "Richtung",
                    Status: "Sperre",
                    Bewertung:
                        $"ACK/NACK-Richtung {kopf.Absender} → " +
                        $"{kopf.Empfaenger} passt nicht zum Testpaket " +
                        $"{paketKopf.Absender} → {paketKopf.Empfaenger}.",
                    NaechsteAktion:
                        "ACK/NACK der richtigen Gegenstation abwarten.",
                    Blockierend: true);
            }

            if (!IstGleichesRufzeichen(
                    inhalt.OriginalAbsender,
                    paketKopf.Absender) ||
                !IstGleichesRufzeichen(
                    inhalt.OriginalEmpfaenger,
                    paketKopf.Empfaenger))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    Nummer: "04",
                    Bereich: "Richtung",
                    Status: "Sperre",
                    Bewertung:
                        $"ORIG {inhalt.OriginalAbsender} → " +
                        $"{inhalt.OriginalEmpfaenger} passt nicht zum Testpaket " +
                        $"{paketKopf.Absender} → {paketKopf.Empfaenger}.",
                    NaechsteAktion:
                        "Gegenstation auf denselben Test-TX-Rahmen prüfen.",
                    Blockierend: true);
            }

            // Returning here means the EigeneStation and Gegenstation checks below do not run when
            // a test packet is known.
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "04",
                Bereich: "Richtung",
                Status: "OK",
                Bewertung:
                    $"Rückweg {kopf.Absender} → {kopf.Empfaenger} passt zum " +
                    $"Testpaket {paketKopf.Absender} → {paketKopf.Empfaenger}.",
                NaechsteAktion: "Modus und CRC-Bezug prüfen.",
                Blockierend: false);
        }

        // A blank EigeneStation skips this check. The own call sign may sit on either side, so a
        // frame the station sent itself also passes.
        if (!string.IsNullOrWhiteSpace(voraussetzungen.EigeneStation) &&
            !IstGleichesRufzeichen(
                kopf.Empfaenger,
                voraussetzungen.EigeneStation) &&
            !IstGleichesRufzeichen(
                kopf.Absender,
                voraussetzungen.EigeneStation))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "04",
                Bereich: "Richtung",
                Status: "Sperre",
                Bewertung:
                    $"Eigenes Rufzeichen {NormalisiereRufzeichen(voraussetzungen.EigeneStation)} kommt in der ACK/NACK-Richtung nicht vor.",
                NaechsteAktion: "Eigenes Rufzeichen und Gegenstation prüfen.",
                Blockierend: true);
        }

        // The same rule applies to the counterpart. In this branch ORIG is not compared; it only
        // appears in the OK message.
        if (!string.IsNullOrWhiteSpace(voraussetzungen.Gegenstation) &&
            !IstGleichesRufzeichen(
                kopf.Absender,
                voraussetzungen.Gegenstation) &&
            !IstGleichesRufzeichen(
                kopf.Empfaenger,
                voraussetzungen.Gegenstation))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "04",
                Bereich: "Richtung",
                Status: "Sperre",
                Bewertung:
                    $"Gegenstation {NormalisiereRufzeichen(voraussetzungen.Gegenstation)} kommt in der ACK/NACK-Richtung nicht vor.",
                NaechsteAktion:
                    "Passenden Steuerrahmen auswählen.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            Nummer: "04",
            Bereich: "Richtung",
            Status: "OK",
            Bewertung:
                $"ACK/NACK-Richtung plausibel: {kopf.Absender} → " +
                $"{kopf.Empfaenger}, ORIG {inhalt.OriginalAbsender} → " +
                $"{inhalt.OriginalEmpfaenger}.",
            NaechsteAktion: "Modus und CRC-Bezug prüfen.",
            Blockierend: false);
    }

    /// <summary>
    /// Point 05 takes the mode from the frame header, not from the payload. It checks, in order:
    /// MVP mode and profile permission, the expected mode, the payload MODUS short name, and then
    /// both CRCs against the expected packet header.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteModusUndCrc(
        Fb2MvpRueckmeldungRxVoraussetzungen voraussetzungen,
        Fb2MvpRueckmeldungInhalt? inhalt)
    {
        if (inhalt is null || voraussetzungen.EmpfangenerSteuerrahmen is null)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "05",
                Bereich: "Modus/CRC",
                Status: "Offen",
                Bewertung: "Noch kein Modus- und CRC-Bezug auswertbar.",
                NaechsteAktion: "Steuerrahmen empfangen.",
                Blockierend: false);
        }

        Fb2UebertragungsModus modus =
            voraussetzungen.EmpfangenerSteuerrahmen.Kopf.Modus;

        // Both definitions are fetched before the checks because the messages need their display
        // names.
        Fb2ModusDefinition modusDefinition =
            Fb2ModusKatalog.Hole(modus);

        Fb2BetriebsprofilDefinition profil =
            Fb2BetriebsprofilKatalog.Hole(
                voraussetzungen.Betriebsprofil);

        // Both conditions must hold: the mode is in the MVP mode set, and the selected operating
        // profile allows it.
        if (!Fb2MvpBetriebsfreigabePruefung.MvpModi.Contains(modus) ||
            !Fb2BetriebsprofilKatalog.IstModusErlaubt(
                voraussetzungen.Betriebsprofil,
                modus))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "05",
                Bereich: "Modus/CRC",
                Status: "Sperre",
                Bewertung:
                    $"{modusDefinition.AnzeigeName} ist im Profil " +
                    $"{profil.AnzeigeName} für ACK/NACK-RX nicht zulässig.",
                NaechsteAktion:
                    "Profil oder Gegenstationsmodus passend wählen.",
                Blockierend: true);
        }

        // ErwarteterModus is optional; when it is set, the header mode must equal it.
        if (voraussetzungen.ErwarteterModus is not null &&
            modus != voraussetzungen.ErwarteterModus.Value)
        {
            Fb2ModusDefinition erwartet =
                Fb2ModusKatalog.Hole(
                    voraussetzungen.ErwarteterModus.Value);

            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "05",
                Bereich: "Modus/CRC",
                Status: "Sperre",
                Bewertung:
                    $"ACK/NACK-Modus {modusDefinition.AnzeigeName} passt " +
                    $"nicht zum erwarteten Modus {erwartet.AnzeigeName}.",
                NaechsteAktion:
                "ACK/NACK im gleichen Modus wie das Testpaket erwarten.",
                Blockierend: true);
        }

        // An empty payload MODUS skips this comparison. Otherwise the short names must match,
        // ignoring case.
        if (!string.IsNullOrWhiteSpace(inhalt.ModusKurzname) &&
            !inhalt.ModusKurzname.Equals(
                modusDefinition.Kurzname,
                StringComparison.OrdinalIgnoreCase))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "05",
                Bereich: "Modus/CRC",
                Status: "Sperre",
                Bewertung:
                    $"Payload-Modus {inhalt.ModusKurzname} passt nicht zum " +
                    $"Rahmenmodus {modusDefinition.Kurzname}.",
                NaechsteAktion: "Steuerrahmen neu empfangen.",
                Blockierend: true);
        }

        // CRCs are compared only against a known test packet, and a CRC missing from the payload
        // is skipped. Example: KOPFCRC=1A2B against a packet header CRC of 0x1A2C gives a Sperre
        // reading 'Kopf-CRC 1A2B passt nicht zum Testpaket 1A2C'.
        if (voraussetzungen.ErwarteterPaketrahmen is not null)
        {
            Fb2Rahmenkopf paketKopf =
                voraussetzungen.ErwarteterPaketrahmen.Kopf;

            if (inhalt.KopfPruefsumme.HasValue &&
                inhalt.KopfPruefsumme.Value != paketKopf.KopfPruefsumme)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    Nummer: "05",
                    Bereich: "Modus/CRC",
                    Status: "Sperre",
                    Bewertung:
                        $"Kopf-CRC {inhalt.KopfPruefsumme.Value:X4} passt " +
                        $"nicht zum Testpaket {paketKopf.KopfPruefsumme:X4}.",
                    NaechsteAktion:
                    "ACK/NACK zum richtigen Testpaket abwarten.",
                    Blockierend: true);
            }

            if (inhalt.NutzdatenPruefsumme.HasValue &&
                inhalt.NutzdatenPruefsumme.Value !=
                    paketKopf.NutzdatenPruefsumme)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    Nummer: "05",
                    Bereich: "Modus/CRC",
                    Status: "Sperre",
                    Bewertung:
                        $"Nutzdaten-CRC {inhalt.NutzdatenPruefsumme.Value:X4} " +
                        $"passt nicht zum Testpaket " +
                        $"{paketKopf.NutzdatenPruefsumme:X4}.",
                    NaechsteAktion:
                    "ACK/NACK zum richtigen Testpaket abwarten.",
                    Blockierend: true);
            }
        }

        // Missing CRCs show as '-' in this message, so an OK here does not prove that any CRC was
        // compared.
        return new Fb2MvpBetriebsfreigabePunkt(
            Nummer: "05",
            Bereich: "Modus/CRC",
            Status: "OK",
            Bewertung:
                $"{modusDefinition.AnzeigeName}, Kopf-CRC " +
                $"{inhalt.KopfPruefsumme?.ToString("X4", System.Globalization.CultureInfo.InvariantCulture) ?? "-"}, " +
                $"Nutzdaten-CRC " +
                $"{inhalt.NutzdatenPruefsumme?.ToString("X4", System.Globalization.CultureInfo.InvariantCulture) ?? "-"} " +
                "passen zum Zuordnungsbezug.",
            NaechsteAktion: "ACK/NACK-Nachweis dokumentieren.",
            Blockierend: false);
    }

    /// <summary>
    /// Point 06 is evaluated even when nothing was decoded, and the first of five failing
    /// conditions decides the result. The conditions are: active PTT, released real CAT PTT, a
    /// running send path, productive TX not marked locked, and a payload not marking automation as
    /// locked. The last one is skipped when inhalt is null, so point 06 can be OK with no frame at
    /// all.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteTxSicherheitUndAutomatik(
        Fb2MvpRueckmeldungRxVoraussetzungen voraussetzungen,
        Fb2MvpRueckmeldungInhalt? inhalt)
    {
        if (voraussetzungen.PttAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "06",
                Bereich: "TX-Sicherheit",
                Status: "Sperre",
                Bewertung: "PTT ist aktiv, während ACK/NACK-RX bewertet wird.",
                NaechsteAktion: "PTT ausschalten und ACK/NACK-RX erneut prüfen.",
                Blockierend: true);
        }

        if (voraussetzungen.EchteCatPttFreigegeben)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "06",
                Bereich: "TX-Sicherheit",
                Status: "Sperre",
                Bewertung: "Echte CAT-PTT ist freigegeben.",
                NaechsteAktion: "CAT-PTT für ACK/NACK-RX sperren.",
                Blockierend: true);
        }

        if (voraussetzungen.SendemotorLaeuft)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "06",
                Bereich: "TX-Sicherheit",
                Status: "Sperre",
                Bewertung: "Ein Sendepfad läuft bereits.",
                NaechsteAktion:
                    "Sendepfad beenden, bevor ACK/NACK-RX bewertet wird.",
                Blockierend: true);
        }

        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "06",
                Bereich: "TX-Sicherheit",
                Status: "Sperre",
                Bewertung: "Produktiver FB2-TX ist nicht gesperrt markiert.",
                NaechsteAktion: "Produktiven FB2-TX sperren.",
                Blockierend: true);
        }

        // A decoded payload must itself declare automation locked, following the AUTOMATIK rule in
        // the decoder.
        if (inhalt is not null && !inhalt.AutomatikGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                Nummer: "06",
                Bereich: "TX-Sicherheit",
                Status: "Sperre",
                Bewertung:
                    "ACK/NACK-Nutzlast markiert die Automatik nicht als " +
                    "gesperrt.",
                NaechsteAktion:
                    "Nur MVP-Steuerrahmen mit gesperrter Automatik akzeptieren.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            Nummer: "06",
            Bereich: "TX-Sicherheit",
            Status: "OK",
            Bewertung:
                "ACK/NACK-RX löst keine Antwort, keine PTT, keine Warteschlange " +
                "und keine Mesh-Weiterleitung aus.",
            NaechsteAktion:
                "Als Nachweis übernehmen, aber nicht automatisch reagieren.",
            Blockierend: false);
    }

    /// <summary>
    /// Picks the action by fixed priority: the first blocking Sperre in point order, else the first
    /// open point, else the first warning, else a closing text. Example: a non-control frame
    /// received while PTT is active gives Sperren on 01 and 06, and the action of 01 is returned.
    /// </summary>
    private static string BestimmeNaechsteAktion(
        string status,
        IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte,
        string art)
    {
        Fb2MvpBetriebsfreigabePunkt? sperre = punkte.FirstOrDefault(
            punkt => punkt.Blockierend && IstSperre(punkt.Status));

        if (sperre is not null)
        {
            return sperre.NaechsteAktion;
        }

        Fb2MvpBetriebsfreigabePunkt? offen = punkte.FirstOrDefault(
            punkt => IstOffen(punkt.Status));

        if (offen is not null)
        {
            return offen.NaechsteAktion;
        }

        Fb2MvpBetriebsfreigabePunkt? warnung = punkte.FirstOrDefault(
            punkt => IstWarnung(punkt.Status));

        if (warnung is not null)
        {
            return warnung.NaechsteAktion;
        }

        // Reached only when no point is Sperre, Offen or Warnung. Zugeordnet then points to the
        // next manual step, and any other status asks for a recheck.
        return status == "zugeordnet"
            ? $"{art}-RX ist dem Testpaket zugeordnet; als nächstes " +
              "kontrollierte manuelle Antwortlogik vorbereiten."
            : "FB2-MVP-ACK/NACK-RX erneut prüfen.";
    }

    /// <summary>
    /// Splits ORIG at its first '&gt;'; a missing '&gt;', or one at the very start or end, fails at
    /// once. Everything after the first '&gt;' becomes the receiver. Both parts are trimmed and
    /// must pass IstRufzeichenPlausibel. Example: 'AAA &gt; BBB' gives AAA and BBB, while '&gt;BBB'
    /// and 'AAA&gt;' fail.
    /// </summary>
    private static bool VersucheOriginalRichtung(
        string text,
        out string absender,
        out string empfaenger)
    {
        absender = string.Empty;
        empfaenger = string.Empty;

        int trenner = text.IndexOf('>');

        if (trenner <= 0 ||
            trenner >= text.Length - 1)
        {
            return false;
        }

        absender = text[..trenner].Trim();
        empfaenger = text[(trenner + 1)..].Trim();

        return IstRufzeichenPlausibel(absender) &&
               IstRufzeichenPlausibel(empfaenger);
    }

    /// <summary>
    /// Parses hex in invariant culture into the range 0 to FFFF, so values like 1A2B or 00ff parse.
    /// A missing key, non-hex text or a value above FFFF all give null rather than an error.
    /// </summary>
    private static ushort? LeseHexPruefsumme(
        IReadOnlyDictionary<string, string> felder,
        string schluessel)
    {
        if (!felder.TryGetValue(schluessel, out string? text) ||
            !ushort.TryParse(
                text,
                System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture,
                out ushort wert))
        {
            return null;
        }

        return wert;
    }

    /// <summary>
    /// Every kind other than Nack is shown as ACK.
    /// </summary>
    private static string FormatiereRueckmeldung(
        Fb2MvpRueckmeldungArt art)
    {
        return art != Fb2MvpRueckmeldungArt.Nack
            ? "ACK"
            : "NACK";
    }

    /// <summary>
    /// A call sign is plausible when, after trimming, it has at least three characters and is not
    /// UNBEKANNT in any casing. Null counts as empty and fails. Example: 'AB' fails and 'AAA'
    /// passes.
    /// </summary>
    private static bool IstRufzeichenPlausibel(string rufzeichen)
    {
        string normal = NormalisiereRufzeichen(rufzeichen);

        return normal.Length >= 3 &&
               !normal.Equals(
                   "UNBEKANNT",
                   StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Compares after normalising both sides, so ' aaa' and 'AAA' match, and two nulls also match
    /// as empty strings.
    /// </summary>
    private static bool IstGleichesRufzeichen(
        string links,
        string rechts)
    {
        return NormalisiereRufzeichen(links).Equals(
            NormalisiereRufzeichen(rechts),
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Null becomes empty so callers need no null checks; the result is trimmed and upper-cased
    /// with the invariant culture.
    /// </summary>
    private static string NormalisiereRufzeichen(string rufzeichen)
    {
        return (rufzeichen ?? string.Empty)
            .Trim()
            .ToUpperInvariant();
    }

    /// <summary>
    /// The status helpers compare, ignoring case, against the exact words the check methods write:
    /// OK, Offen, Warnung and Sperre.
    /// </summary>
    private static bool IstOk(string status)
    {
        return status.Equals(
            "OK",
            StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstOffen(string status)
    {
        return status.Equals(
            "Offen",
            StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstWarnung(string status)
    {
        return status.Equals(
            "Warnung",
            StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstSperre(string status)
    {
        return status.Equals(
            "Sperre",
            StringComparison.OrdinalIgnoreCase);
    }
}
