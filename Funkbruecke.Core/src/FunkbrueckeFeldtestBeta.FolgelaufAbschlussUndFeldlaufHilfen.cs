/*
 * Builds a chain of readiness records for a follow-up field run and renders each stage as a report
 * section: a post-run record feeds a closing decision, and the decision feeds closing rework. Each
 * stage derives one base status from its predecessor's ready flag and IstSperre check. It stamps
 * that status on five fixed points, counts blocking points and composes a UTC-stamped line that
 * embeds the predecessor's line. The decision must therefore be built before the rework. The
 * private helpers read live capture sheets, pick a target station from a start command, turn a
 * last packet frame into evidence through the packet codec, and map preparation points onto
 * reconciliation points using evaluations keyed by multi-station case number.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Copies the record's status, summary and next action unchanged and only extends the line text
    /// with the points, joined by " · ".
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufFolgelaufNachlaufbelegBerichtAbschnitt(FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg beleg)
    {
        // Each point renders as its zero-padded number, area and status, then its required proof;
        // for example, Nummer 7 becomes "07".
        var punkte = string.Join(" · ", beleg.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Folgelauf-Nachlaufbeleg",
            beleg.Status,
            beleg.Kurzfassung,
            beleg.Nachlaufzeile + " · Nachlaufpunkte: " + punkte,
            beleg.NaechsteAktion);
    }

    /// <summary>
    /// Derives the closing decision from the post-run record alone; erstelltAm only feeds the
    /// timestamp and is also stored on the result.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung ErzeugeFeldversuchStartlaufFolgelaufAbschlussentscheidung(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg nachlaufbeleg,
        DateTimeOffset erstelltAm)
    {
        // The local factory sets each point's Blockierend flag from IstSperre on that point's own
        // status, so the flag can never disagree with the status text.
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungspunkt Punkt(int nummer, string bereich, string status, string entscheidungsregel, string pflichtnachweis, string naechsteAktion) =>
            new(nummer, bereich, status, entscheidungsregel, pflichtnachweis, naechsteAktion, IstSperre(status));

        // Both conditions must hold: a record that is not BelegBereit, or whose status IstSperre
        // flags, turns every point into "Sperre" and hands the post-run record's next action to
        // every point.
        var basisOk = nachlaufbeleg.BelegBereit && !IstSperre(nachlaufbeleg.Status);
        var statusBasis = basisOk ? "OK" : "Sperre";
        var aktionBasis = basisOk
            ? "Folgelauf-Abschlussentscheidung bestätigen und den nächsten Beleg für Abschluss oder Nachversuch vorbereiten."
            : nachlaufbeleg.NaechsteAktion;
        // All five points get the same statusBasis and aktionBasis; only the area, rule and proof
        // texts differ between them.
        var punkte = new[]
        {
            Punkt(1, "Nachlauf vollständig", statusBasis, "Die Entscheidung übernimmt nur vollständig belegte Antwort-, Nachversuch- und Exportdaten.", "Nachlaufzeile, Antwortauswertung, Nachversuchentscheidung und Exportabschluss liegen zusammen vor.", aktionBasis),
            Punkt(2, "Abschlusslage", statusBasis, "Aus ACK/NACK/offen entsteht die Lage abgeschlossen, nacharbeiten, nachversuchen oder sperren.", "Entscheidung nennt Abschlussstatus, Begründung, Paketbezug und verantwortliche Testleitung.", aktionBasis),
            Punkt(3, "Doppelsendungsschutz", statusBasis, "Ein bereits bewerteter Folgelauf darf nicht versehentlich erneut als neuer Sendelauf gestartet werden.", "Abschlusszeile verweist auf denselben Nachlaufbeleg und hält TX bis zur nächsten Freigabe gesperrt.", aktionBasis),
            Punkt(4, "Nachversuchübergabe", statusBasis, "Offene oder negative Antwortlagen werden gezielt an Nachversuch oder Sperrenauflösung übergeben.", "Übergabe nennt Zielstation, Wartezeit, Grund, nächste Aktion und Rückfallplan.", aktionBasis),
            Punkt(5, "Bericht und Export", statusBasis, "Die Abschlussentscheidung wird als eigener Nachweis in Bericht und Exportübersicht geführt.", "Berichtabschnitt und Exportzeile enthalten Entscheidung, Nachlaufbezug und nächste Testleitungsaktion.", aktionBasis)
        };
        // Because every point carries the same status, this count is either 0 or 5, never anything
        // in between.
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        var status = blockierend == 0 ? "OK" : "Sperre";
        // When blocked, the upstream next action is passed on, so the test lead is pointed at what
        // must be resolved in the post-run record.
        var aktion = status == "OK"
            ? "Abschlussentscheidung nach dem Nachlauf bestätigen; danach Abschlussprotokoll oder Nachversuchauftrag vorbereiten."
            : nachlaufbeleg.NaechsteAktion;
        var kurzfassung = status == "OK"
            ? "Folgelauf-Abschlussentscheidung bereit"
            : "Folgelauf-Abschlussentscheidung gesperrt";
        var bereiche = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        // The offset is normalised to UTC and formatted with the invariant culture; an input at
        // +02:00 therefore shows a clock time two hours earlier, followed by the literal "UTC".
        var zeitpunkt = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // The predecessor's Nachlaufzeile is embedded as the basis, so each later stage's line
        // contains the full line of the stage before it.
        var entscheidungszeile = $"{zeitpunkt} · Startlauf-Folgelauf-Abschlussentscheidung · Entscheidung: {kurzfassung} · Entscheidungspunkte: {bereiche} · Grundlage: {nachlaufbeleg.Nachlaufzeile} · Nächster Schritt: {aktion}";

        // The ready flag is true only for status "OK". The summary counts ready points as total
        // minus blocking: unblocked gives "5/5 … bereit, 0 blockierend", and blocked gives "0/5 …
        // bereit, 5 blockierend".
        return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung(
            erstelltAm,
            status,
            status == "OK",
            punkte.Length,
            blockierend,
            $"Feldversuch-Startlauf-Folgelauf-Abschlussentscheidung: {punkte.Length - blockierend}/{punkte.Length} Entscheidungspunkte bereit, {blockierend} blockierend.",
            entscheidungszeile,
            aktion,
            punkte);
    }

    /// <summary>
    /// Same rendering as the post-run section, but the line text comes from Entscheidungszeile and
    /// the label names decision points.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufFolgelaufAbschlussentscheidungBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung entscheidung)
    {
        var punkte = string.Join(" · ", entscheidung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Folgelauf-Abschlussentscheidung",
            entscheidung.Status,
            entscheidung.Kurzfassung,
            entscheidung.Entscheidungszeile + " · Entscheidungspunkte: " + punkte,
            entscheidung.NaechsteAktion);
    }

    /// <summary>
    /// Mirrors the decision step one level further down: each rework point also carries a marker,
    /// and the result additionally reports how many points are open.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit ErzeugeFeldversuchStartlaufFolgelaufAbschlussnacharbeit(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung entscheidung,
        DateTimeOffset erstelltAm)
    {
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitspunkt Punkt(int nummer, string bereich, string status, string nacharbeitsregel, string pflichtnachweis, string naechsteAktion, string marker) =>
            new(nummer, bereich, status, nacharbeitsregel, pflichtnachweis, naechsteAktion, marker, IstSperre(status));

        // Readiness here depends on the decision's AbschlussBereit flag and its status, not on the
        // original post-run record.
        var basisOk = entscheidung.AbschlussBereit && !IstSperre(entscheidung.Status);
        var statusBasis = basisOk ? "OK" : "Sperre";
        var aktionBasis = basisOk
            ? "Folgelauf-Abschlussnacharbeit bestätigen und Abschlussprotokoll oder Nachversuchauftrag vorbereiten."
            : entscheidung.NaechsteAktion;
        var punkte = new[]
        {
            Punkt(1, "Abschlussübernahme", statusBasis, "Die Abschlussentscheidung wird unverändert als Grundlage der Nacharbeit übernommen.", "Entscheidungszeile, Status, Paketbezug und Testleitungsaktion liegen gemeinsam vor.", aktionBasis, "Entscheidung übernehmen"),
            Punkt(2, "Offene Nacharbeit", statusBasis, "Offene Abschlusslagen werden als konkrete Nacharbeit statt als erneuter Sendelauf geführt.", "Nacharbeit nennt Bereich, Pflichtnachweis, Befund, Verantwortlichen und nächste Aktion.", aktionBasis, "Nacharbeit sichtbar halten"),
            Punkt(3, "Nachversuchübergabe", statusBasis, "Nachversuchbedarf wird an den nächsten Auftrag übergeben, ohne die aktuelle Paketlage zu überschreiben.", "Übergabe enthält Grund, Zielstation, Wartezeit, Rückfallplan und Sperrenhinweis.", aktionBasis, "Nachversuch gezielt vorbereiten"),
            Punkt(4, "Exportmarkierung", statusBasis, "Bericht und Export markieren die Nacharbeit als erledigt, offen, gesperrt oder an Nachversuch übergeben.", "Exportzeile nennt Abschlussentscheidung, Nacharbeitsmarker und Downloadstatus.", aktionBasis, "Export markieren"),
            Punkt(5, "Nächster Beleg", statusBasis, "Die Nacharbeit benennt, ob Abschlussprotokoll, Nachversuchauftrag oder Sperrenauflösung folgt.", "Nächste Aktion ist eindeutig Abschlussprotokoll, Nachversuchauftrag oder manuelle Klärung.", aktionBasis, "Folgebeleg wählen")
        };
        // Counts points whose status is not "OK", ignoring case. It does not go through IstSperre,
        // but since all points share one status it is also either 0 or 5.
        var offen = punkte.Count(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        var status = blockierend == 0 ? "OK" : "Sperre";
        var aktion = status == "OK"
            ? "Abschlussnacharbeit nach der Entscheidung bestätigen; danach Abschlussprotokoll oder Nachversuchauftrag vorbereiten."
            : entscheidung.NaechsteAktion;
        var kurzfassung = status == "OK"
            ? "Folgelauf-Abschlussnacharbeit bereit"
            : "Folgelauf-Abschlussnacharbeit gesperrt";
        var bereiche = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        // Markers are listed in point order, matching the order of the area names joined on the
        // line above.
        var marker = string.Join(", ", punkte.Select(punkt => punkt.Marker));
        var zeitpunkt = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // Embeds Entscheidungszeile, which itself contains the Nachlaufzeile, so this line carries
        // the whole chain of stage lines.
        var nacharbeitszeile = $"{zeitpunkt} · Startlauf-Folgelauf-Abschlussnacharbeit · Entscheidung: {kurzfassung} · Nacharbeitspunkte: {bereiche} · Marker: {marker} · Grundlage: {entscheidung.Entscheidungszeile} · Nächster Schritt: {aktion}";

        // The summary reports ready, open and blocking counts together; in the unblocked case it
        // reads "5/5 … bereit, 0 offen, 0 blockierend".
        return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit(
            erstelltAm,
            status,
            status == "OK",
            punkte.Length,
            offen,
            blockierend,
            $"Feldversuch-Startlauf-Folgelauf-Abschlussnacharbeit: {punkte.Length - blockierend}/{punkte.Length} Nacharbeitspunkte bereit, {offen} offen, {blockierend} blockierend.",
            nacharbeitszeile,
            aktion,
            punkte);
    }

    /// <summary>
    /// Like the other report sections, but each point's text also names its marker after the
    /// required proof.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufFolgelaufAbschlussnacharbeitBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit nacharbeit)
    {
        var punkte = string.Join(" · ", nacharbeit.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}, Marker {punkt.Marker}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Folgelauf-Abschlussnacharbeit",
            nacharbeit.Status,
            nacharbeit.Kurzfassung,
            nacharbeit.Nacharbeitszeile + " · Nacharbeitspunkte: " + punkte,
            nacharbeit.NaechsteAktion);
    }

    /// <summary>
    /// Returns the integer in the first capture group of MehrstationsFallRegex. It returns null
    /// when the regex does not match or when the group is not parseable as an int, for example a
    /// value beyond int range.
    /// </summary>
    private static int? ErmittleMehrstationsFallNummer(string zielMehrstationsfall)
    {
        var treffer = MehrstationsFallRegex.Match(zielMehrstationsfall);
        return treffer.Success && int.TryParse(treffer.Groups[1].Value, out var nummer)
            ? nummer
            : null;
    }

    /// <summary>
    /// Looks up the field name case-insensitively, and the first match wins if names repeat. A
    /// missing field, or a null Sollwert, yields "offen".
    /// </summary>
    private static string WertFuerLiveErfassungsfeld(FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen bogen, string feldname) =>
        bogen.Felder.FirstOrDefault(feld => feld.Feld.Equals(feldname, StringComparison.OrdinalIgnoreCase))?.Sollwert ?? "offen";

    /// <summary>
    /// A missing field yields "Warnung" as its status, so an absent field is never treated as OK.
    /// </summary>
    private static string FeldStatusFuerLiveErfassungsfeld(FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen bogen, string feldname) =>
        bogen.Felder.FirstOrDefault(feld => feld.Feld.Equals(feldname, StringComparison.OrdinalIgnoreCase))?.Status ?? "Warnung";

    /// <summary>
    /// Picks the target station from the start command. It first takes the text after the
    /// case-insensitive "Startauftrag:" marker up to the first comma, then falls back to the first
    /// RufzeichenRegex match, and finally returns a hint text.
    /// </summary>
    private static string ErmittleLiveBedienmaskeZielstation(FunkbrueckeBetaFolgebelegFeldlaufStartauftrag startauftrag)
    {
        var startauftragIndex = startauftrag.Startbefehl.IndexOf("Startauftrag:", StringComparison.OrdinalIgnoreCase);
        if (startauftragIndex >= 0)
        {
            // Takes everything after the marker and trims it; for "Startauftrag: X, Y" this leaves
            // "X, Y".
            var auftrag = startauftrag.Startbefehl[(startauftragIndex + "Startauftrag:".Length)..].Trim();
            var komma = auftrag.IndexOf(',', StringComparison.Ordinal);
            // Requiring komma > 0 rejects an empty station before the comma. Text with no comma at
            // all also falls through to the callsign search.
            if (komma > 0)
            {
                return auftrag[..komma].Trim();
            }
        }

        // Only the first callsign match is used, and it is upper-cased with the invariant culture.
        var rufzeichen = RufzeichenRegex.Matches(startauftrag.Startbefehl)
            .Cast<Match>()
            .Select(treffer => treffer.Value.ToUpperInvariant())
            .FirstOrDefault();
        return string.IsNullOrWhiteSpace(rufzeichen)
            ? "Zielstation aus Ziel-Fall prüfen"
            : rufzeichen;
    }

    /// <summary>
    /// Rejects blank IDs and the two placeholder IDs that ErzeugeFeldlaufPaketbeleg returns for a
    /// missing or undecodable frame.
    /// </summary>
    private static bool IstGueltigePaketId(string paketId)
    {
        return !string.IsNullOrWhiteSpace(paketId)
               && !paketId.Equals("keine Paket-ID", StringComparison.OrdinalIgnoreCase)
               && !paketId.Equals("ungültig", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Treats the listening window as occupied if IstSperre flags the text or if any keyword
    /// appears as a case-insensitive substring.
    /// </summary>
    private static bool IstFeldlaufHorchfensterBelegt(string text)
    {
        return !string.IsNullOrWhiteSpace(text)
               && (IstSperre(text)
                   || text.Contains("fremd", StringComparison.OrdinalIgnoreCase)
                   || text.Contains("belegt", StringComparison.OrdinalIgnoreCase)
                   || text.Contains("blockiert", StringComparison.OrdinalIgnoreCase)
                   || text.Contains("Restwartezeit", StringComparison.OrdinalIgnoreCase)
                   || text.Contains("abgebrochen", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Checks independently of the occupied test, so a text containing both "frei" and "belegt"
    /// satisfies both. The invalid-frame phrase matches the summary ErzeugeFeldlaufPaketbeleg
    /// writes for undecodable frames, and that summary therefore counts as free.
    /// </summary>
    private static bool IstFeldlaufHorchfensterFrei(string text)
    {
        return !string.IsNullOrWhiteSpace(text)
               && (text.Contains("frei", StringComparison.OrdinalIgnoreCase)
                   || text.Contains("kein gültiger FB1-Rahmen", StringComparison.OrdinalIgnoreCase)
                   || text.Contains("eigenes FB1-Echo", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Has three outcomes. A blank frame or one containing "noch kein" is absent. A frame the codec
    /// cannot decode, or that decodes to null, is present but invalid, with the codec error
    /// appended. Anything else is valid. Typ is Chat in both non-valid cases, so check Gueltig
    /// before relying on Typ.
    /// </summary>
    private static (bool Vorhanden, bool Gueltig, PaketTyp Typ, string PaketId, string Kurzfassung) ErzeugeFeldlaufPaketbeleg(string letzterPaketRahmen)
    {
        if (string.IsNullOrWhiteSpace(letzterPaketRahmen) || letzterPaketRahmen.Contains("noch kein", StringComparison.OrdinalIgnoreCase))
        {
            return (false, false, PaketTyp.Chat, "keine Paket-ID", "Noch kein FB1-Paketrahmen vorhanden.");
        }

        if (!FunkbrueckePaketCodec.VersucheDekodieren(letzterPaketRahmen, out var paket, out var fehler) || paket is null)
        {
            return (true, false, PaketTyp.Chat, "ungültig", "Letzter Rahmen ist kein gültiger FB1-Rahmen: " + fehler);
        }

        // A blank PaketId falls back to the sequence number; for example, sequence 42 becomes "Seq
        // 42".
        var paketId = string.IsNullOrWhiteSpace(paket.PaketId) ? $"Seq {paket.Sequenznummer}" : paket.PaketId;
        var ack = paket.AckErforderlich ? "ACK-pflichtig" : "ohne ACK-Pflicht";
        return (true, true, paket.Typ, paketId, $"Paket-ID {paketId}, Seq {paket.Sequenznummer}, Typ {paket.Typ}, {paket.Absender} -> {paket.Empfaenger}, {ack}.");
    }

    /// <summary>
    /// Only Chat and Weiterleitung packets count as payload; every other packet type returns false.
    /// </summary>
    private static bool IstFeldlaufNutzpaket(PaketTyp typ)
    {
        return typ is PaketTyp.Chat or PaketTyp.Weiterleitung;
    }

    /// <summary>
    /// Resolves a preparation point against the current evaluations. There are three cases: no case
    /// number, a case missing from the dictionary, or a found case whose statuses are copied in.
    /// </summary>
    private static FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleichspunkt ErzeugeFolgebelegFeldlaufNachweisAbgleichspunkt(
        FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt punkt,
        IReadOnlyDictionary<int, FunkbrueckeMehrstationsFeldtestBewertung> bewertungenNachFall)
    {
        // Without a case number the point targets report or export. Its status collapses to
        // "Sperre" if IstSperre flags it, and to "OK" for anything else, including warnings.
        if (punkt.MehrstationsFallNummer is not { } fallNummer)
        {
            var zielStatus = IstSperre(punkt.Status) ? "Sperre" : "OK";
            return new FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleichspunkt(
                punkt.Nummer,
                punkt.Abschnitt,
                zielStatus,
                null,
                punkt.ZielMehrstationsfall,
                punkt.ZielEingabefeld,
                "Bericht-/Exportziel",
                punkt.VorbereiteterText,
                punkt.NaechsteAktion);
        }

        // A case number that has no evaluation gives "Warnung" and keeps the number, so the
        // missing case stays identifiable.
        if (!bewertungenNachFall.TryGetValue(fallNummer, out var bewertung))
        {
            return new FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleichspunkt(
                punkt.Nummer,
                punkt.Abschnitt,
                "Warnung",
                fallNummer,
                punkt.ZielMehrstationsfall,
                punkt.ZielEingabefeld,
                "Ziel-Fall fehlt",
                "Mehrstationsfall ist in der aktuellen Bewertung nicht vorhanden.",
                "Mehrstations-Testfälle aktualisieren und Ziel-Fall erneut öffnen.");
        }

        // A target field containing "Beobachtung" takes the overall status, and any other field
        // takes the proof status. The FB1/Mesh field "Beobachtung/Nachweis" therefore uses
        // Gesamtstatus, while the Vor-TX field "Nachweis" uses Nachweisstatus.
        var status = punkt.ZielEingabefeld.Contains("Beobachtung", StringComparison.OrdinalIgnoreCase)
            ? bewertung.Gesamtstatus
            : bewertung.Nachweisstatus;
        var bewertungsstatus = $"Ergebnis {bewertung.Ergebnisstatus}, Nachweis {bewertung.Nachweisstatus}, Gesamt {bewertung.Gesamtstatus}";
        // Without a stored result a fixed notice is used; otherwise observation and proof are each
        // shortened by KuerzeFeldlaufAbgleichText.
        var gespeichert = bewertung.Ergebnis is null
            ? "Noch kein gespeichertes Mehrstations-Ergebnis im Ziel-Fall."
            : "Beobachtung: " + KuerzeFeldlaufAbgleichText(bewertung.Ergebnis.Beobachtung)
            + " Nachweis: " + KuerzeFeldlaufAbgleichText(bewertung.Ergebnis.Nachweis);
        // Only the exact strings "OK" and "Sperre" get specific actions; "Warnung", other values
        // or a different casing fall to the generic replace-the-draft action.
        var naechste = status switch
        {
            "OK" => "Nachweis im Feldtestbericht und Exportpaket sichern.",
            "Sperre" => "Sperre im Ziel-Fall klären und Feldlauf erst nach Freigabe wiederholen.",
            _ => "Ziel-Fall öffnen und vorbereiteten Text durch echte Paket-, ACK-/Route- und Archivwerte ersetzen."
        };
        return new FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleichspunkt(
            punkt.Nummer,
            punkt.Abschnitt,
            status,
            fallNummer,
            punkt.ZielMehrstationsfall,
            punkt.ZielEingabefeld,
            bewertungsstatus,
            gespeichert,
            naechste);
    }

    /// <summary>
    /// Blank or null text becomes "offen". Longer text is capped at 140 characters: a 200-character
    /// text is cut to 137 characters plus "...", which totals 140.
    /// </summary>
    private static string KuerzeFeldlaufAbgleichText(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "offen";
        }

        var bereinigt = text.Trim();
        // Trimming happens before the length check, so surrounding whitespace never counts toward
        // the limit.
        return bereinigt.Length <= 140 ? bereinigt : bereinigt[..137] + "...";
    }

    /// <summary>
    /// Builds a preparation point from a checklist point according to its section. The three report
    /// and export sections carry no case number; Vor-TX and FB1/Mesh are built by
    /// ErzeugeMehrstationsVorbereitungsPunkt with case-specific hint texts.
    /// </summary>
    private static FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt ErzeugeFolgebelegFeldlaufNachweisVorbereitungspunkt(
        FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt punkt,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt,
        FunkbrueckeMehrstationsFeldtestfall? zielFall,
        FunkbrueckeMehrstationsFeldtestErfassungshilfe? hilfe,
        string zielBeschreibung,
        bool hatMehrstationsziel)
    {
        // Section names are matched exactly and case-sensitively, and any unlisted section becomes
        // a plain report note carrying the point's own text and source.
        return punkt.Abschnitt switch
        {
            "Startprotokoll" => new FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt(
                punkt.Nummer,
                punkt.Abschnitt,
                punkt.Status,
                null,
                "Feldtestbericht",
                "Berichtnotiz",
                "Startprotokoll-Nachweis: " + punkt.Berichtnotiz + " Quelle: " + punkt.Quelle,
                "Startprotokoll-Vorlesezeile",
                punkt.NaechsteAktion),
            "FB2-Laboranhang" => new FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt(
                punkt.Nummer,
                punkt.Abschnitt,
                punkt.Status,
                null,
                "Feldtestbericht",
                "Berichtanlage",
                "FB2-Laboranhang: " + punkt.Berichtnotiz + " Entscheidung: " + punkt.Abhakpunkt,
                "FB2-Laborhinweis",
                punkt.NaechsteAktion),
            "Bericht und Export" => new FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt(
                punkt.Nummer,
                punkt.Abschnitt,
                punkt.Status,
                null,
                "Exportpaket",
                "Exportübersicht",
                "Export-Nachweis: " + punkt.Nachweisziel,
                punkt.Quelle,
                punkt.NaechsteAktion),
            "Vor-TX" => ErzeugeMehrstationsVorbereitungsPunkt(
                punkt,
                zielFall!,
                zielBeschreibung,
                hatMehrstationsziel,
                "Nachweis",
                hilfe is null
                    ? "Vor-TX-Nachweis wartet auf einen öffnungsfähigen Mehrstationsfall."
                    : "Abhakplan Vor-TX " + zielBeschreibung + ": Kanal frei, belegt oder abgebrochen dokumentieren; nur ein dekodierter FB1-Rahmen belegt den Kanal. " + hilfe.NachweisHinweis,
                "Kanalwächter/FB1-Horchfenster"),
            "FB1/Mesh-Erfassung" => ErzeugeMehrstationsVorbereitungsPunkt(
                punkt,
                zielFall!,
                zielBeschreibung,
                hatMehrstationsziel,
                "Beobachtung/Nachweis",
                hilfe is null
                    ? "FB1/Mesh-Nachweis wartet auf einen öffnungsfähigen Mehrstationsfall."
                    : $"Abhakplan FB1/Mesh {zielBeschreibung}: {hilfe.BeobachtungHinweis} {hilfe.NachweisHinweis} Pflichtnachweis laut Funkarbeitspunkt: {arbeitspunkt.Pflichtnachweis}.",
                "Mehrstations-Erfassung und Paketmonitor"),
            _ => new FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt(
                punkt.Nummer,
                punkt.Abschnitt,
                punkt.Status,
                null,
                "Feldtestbericht",
                "Berichtnotiz",
                punkt.Berichtnotiz,
                punkt.Quelle,
                punkt.NaechsteAktion),
        };
    }
}
