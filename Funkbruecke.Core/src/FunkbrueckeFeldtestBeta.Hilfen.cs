/*
 * Helpers for the beta field test that turn free report text and recorded radio traces into short
 * status values, and that build the wording for follow-up points. The extraction methods scan text
 * with three shared compiled regexes and fixed keyword lists and return "offen" when nothing is
 * found. The trace checks require status "OK" plus filled fields before a trace counts. For a
 * follow-up point, ZielEingabefeldFuerLiveNachversuchpunkt first picks the input field, and that
 * field name then selects the suggestion text, expectation and release hint.
 */
using System.Text.RegularExpressions;

namespace Funkbruecke.Core.Kern;

// Beta-Feldtest- und Folgebeleghilfen für den Funkbrücke-Kern.
public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Accepts labels such as "Paket-ID", "PaketID", "Paket ID", "Paketkennung", "Sequenz" or
    /// "Seq", an optional ":", "#" or "=", then captures up to 32 characters; IgnoreCase lets the
    /// class match lowercase too. For "Seq #a12 ok" the group is "a12", because the space ends the
    /// capture.
    /// </summary>
    private static readonly Regex PaketKennungRegex = new(@"\b(?:Paket[- ]?ID|Paketkennung|Sequenz|Seq)\s*[:#=]?\s*([-A-Z0-9._/]{1,32})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
    /// <summary>
    /// One to three letters, one digit, one to four letters, then an optional "/" suffix:
    /// "DL1ABC/P" matches whole. Codec names like "FB2L" also fit this shape, which is why
    /// ExtrahiereGegenstation drops values starting with "FB".
    /// </summary>
    private static readonly Regex RufzeichenRegex = new(@"\b[A-Z]{1,3}\d[A-Z]{1,4}(?:/[A-Z0-9]+)?\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
    /// <summary>
    /// Captures at most two digits and has no trailing boundary, so "Fall 123" yields "12".
    /// </summary>
    private static readonly Regex MehrstationsFallRegex = new(@"Fall\s+(\d{1,2})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// Returns up to four distinct call signs in text order, upper-cased and comma-joined. For
    /// "dl1abc an DL1ABC über FB2L, dann OE3XYZ" the result is "DL1ABC, OE3XYZ", since the
    /// duplicate and FB2L are removed.
    /// </summary>
    private static string ExtrahiereGegenstation(string text)
    {
        string[] werte = RufzeichenRegex.Matches(text)
            .Select(treffer => treffer.Value.ToUpperInvariant())
            .Where(wert => !wert.StartsWith("FB", StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(4)
            .ToArray();

        return werte.Length == 0
            ? "offen"
            : string.Join(", ", werte);
    }

    /// <summary>
    /// The first list entry contained in the text wins, so the order decides. "FB2L" must come
    /// before "FB2", because any text with "FB2L" also contains "FB2". A text naming OFDM and 8-FSK
    /// returns "OFDM".
    /// </summary>
    private static string ExtrahiereCodec(string text)
    {
        string[] bekannteCodecs =
        {
            "OFDM",
            "64-MFSK",
            "32-MFSK",
            "16-MFSK",
            "8-FSK",
            "4-FSK",
            "2-FSK",
            "FB2L",
            "FB2",
            "FB1"
        };

        string? code = bekannteCodecs.FirstOrDefault(wert => text.Contains(wert, StringComparison.OrdinalIgnoreCase));
        if (code is not null)
        {
            return code;
        }

        // Reached only when no listed codec appears, so a text with "FB1" and "Mesh" still returns
        // "FB1".
        if (text.Contains("Mesh", StringComparison.OrdinalIgnoreCase))
        {
            return "FB1/Mesh";
        }

        // Catches FSK mentions outside the list, e.g. "MFSK-Test" gives "FSK genannt".
        return text.Contains("FSK", StringComparison.OrdinalIgnoreCase)
            ? "FSK genannt"
            : "offen";
    }

    /// <summary>
    /// Any keyword found as a substring counts, case-insensitive. "Logbuch" matches through "Log".
    /// Umlaut and "ae/ue" spellings are both listed so either form is accepted.
    /// </summary>
    private static string ExtrahiereArchivnachweis(string text)
    {
        return text.Contains("Archiv", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Export", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Screenshot", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Paketmonitor", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Log", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Mitschnitt", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Bericht", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Sendepuffer", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Arbeitsliste", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Ausgangskorb", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Kanalwächter", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Kanalwaechter", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Ereignis", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Protokollstand", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Kompatibilitätsprüfung", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Kompatibilitaetspruefung", StringComparison.OrdinalIgnoreCase)
            ? "Nachweisquelle genannt"
            : "offen";
    }

    /// <summary>
    /// True if the case name or the text hints at multi-hop transfer. The arrow "-&gt;" is compared
    /// ordinally, so any "A -&gt; B" path notation marks the trace as mesh.
    /// </summary>
    private static bool IstMeshFunkspur(string fallName, string text)
    {
        return fallName.Contains("Mesh", StringComparison.OrdinalIgnoreCase) ||
               fallName.Contains("Drei Stationen", StringComparison.OrdinalIgnoreCase) ||
               fallName.Contains("Datei", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Mesh", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Route", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("Weiterleitung", StringComparison.OrdinalIgnoreCase) ||
               text.Contains("->", StringComparison.Ordinal);
    }

    /// <summary>
    /// A trace proves an acknowledgement only with status "OK" in any case, a packet ID, and an ACK
    /// value that is neither blank, "offen" nor "nicht erforderlich".
    /// </summary>
    private static bool IstBrauchbareAckSpur(FunkbrueckeBetaFunkspur spur)
    {
        return spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase) &&
               !IstOffen(spur.PaketId) &&
               !IstOffen(spur.Ack) &&
               !spur.Ack.Equals("nicht erforderlich", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Same pattern as the ACK check, applied to Route, plus a required counter station.
    /// </summary>
    private static bool IstBrauchbareRouteSpur(FunkbrueckeBetaFunkspur spur)
    {
        return spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase) &&
               !IstOffen(spur.Route) &&
               !spur.Route.Equals("nicht erforderlich", StringComparison.OrdinalIgnoreCase) &&
               !IstOffen(spur.Gegenstation);
    }

    private static bool IstBrauchbareKanalwaechterSpur(FunkbrueckeBetaFunkspur spur)
    {
        // The four fields are joined with spaces so one keyword search covers them all; a hit in
        // any single field is enough.
        string text = string.Join(" ", new[]
        {
            spur.Pflichtfelder,
            spur.Archivnachweis,
            spur.Befund,
            spur.NaechsteAktion
        });

        return spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase) &&
               (text.Contains("Kanalwächter", StringComparison.OrdinalIgnoreCase) ||
                text.Contains("Kanalwaechter", StringComparison.OrdinalIgnoreCase) ||
                text.Contains("Horchfenster", StringComparison.OrdinalIgnoreCase) ||
                text.Contains("FB1-Rahmen", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns the first check point whose area matches case-insensitively, or null when none
    /// matches; later duplicates are ignored.
    /// </summary>
    private static FunkbrueckeBetaNachversuchPruefpunkt? SucheNachversuchPruefpunkt(
        FunkbrueckeBetaNachversuchAuswertung nachversuch,
        string bereich)
    {
        return nachversuch.Pruefpunkte.FirstOrDefault(punkt => punkt.Bereich.Equals(bereich, StringComparison.OrdinalIgnoreCase));
    }

    private static string StatusFuerLaufkartenNachweis(
        bool darfBeginnen,
        FunkbrueckeBetaNachversuchPruefpunkt? pruefpunkt)
    {
        // A start block overrides the check point: even an "OK" point yields "Sperre" here.
        if (!darfBeginnen)
        {
            return "Sperre";
        }

        // A missing check point leads to "Warnung", not "Sperre". The comparison here is
        // case-sensitive, unlike IstOk.
        return pruefpunkt?.Status == "OK"
            ? "OK"
            : "Warnung";
    }

    /// <summary>
    /// Treats null, empty and whitespace-only values like the literal "offen" in any case, so
    /// callers need no separate null check.
    /// </summary>
    private static bool IstOffen(string wert)
    {
        return string.IsNullOrWhiteSpace(wert) ||
               wert.Equals("offen", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Turns an empty list into "keine" rather than an empty string.
    /// </summary>
    private static string ListeOderKeine(IReadOnlyList<string> werte)
    {
        return werte.Count == 0
            ? "keine"
            : string.Join(", ", werte);
    }

    /// <summary>
    /// These four helpers share the same test: "OK" in any case. A null status throws, since Equals
    /// is called on the instance.
    /// </summary>
    internal static bool IstOk(string status) => status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    internal static bool IstPruefungOk(string status) => status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    internal static bool IstFreigabe(string status) => status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    internal static bool IstFeldstatusOk(string status) => status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns false if either side is null, including both. Text fields are compared trimmed and
    /// case-insensitive, so " ok " equals "OK"; case number and success flag must match exactly.
    /// </summary>
    internal static bool SindErgebnisseGleich(FunkbrueckeMehrstationsFeldtestErgebnis? links, FunkbrueckeMehrstationsFeldtestErgebnis? rechts)
    {
        return links is not null &&
               rechts is not null &&
               links.FallNummer == rechts.FallNummer &&
               links.Beobachtung.Trim().Equals(rechts.Beobachtung.Trim(), StringComparison.OrdinalIgnoreCase) &&
               links.Nachweis.Trim().Equals(rechts.Nachweis.Trim(), StringComparison.OrdinalIgnoreCase) &&
               links.Abweichung.Trim().Equals(rechts.Abweichung.Trim(), StringComparison.OrdinalIgnoreCase) &&
               links.ErfolgBestaetigt == rechts.ErfolgBestaetigt;
    }

    /// <summary>
    /// Applies the identical rules to stored results.
    /// </summary>
    internal static bool SindGespeicherteErgebnisseGleich(FunkbrueckeMehrstationsFeldtestErgebnis? links, FunkbrueckeMehrstationsFeldtestErgebnis? rechts)
    {
        return links is not null &&
               rechts is not null &&
               links.FallNummer == rechts.FallNummer &&
               links.Beobachtung.Trim().Equals(rechts.Beobachtung.Trim(), StringComparison.OrdinalIgnoreCase) &&
               links.Nachweis.Trim().Equals(rechts.Nachweis.Trim(), StringComparison.OrdinalIgnoreCase) &&
               links.Abweichung.Trim().Equals(rechts.Abweichung.Trim(), StringComparison.OrdinalIgnoreCase) &&
               links.ErfolgBestaetigt == rechts.ErfolgBestaetigt;
    }

    /// <summary>
    /// Area names are matched exactly and case-sensitive; any other spelling falls to the generic
    /// rework action.
    /// </summary>
    internal static string NaechsteAktionFuerAbschlussBereich(string bereich) => bereich switch
    {
        "Speicherprüfung" => "Speicherfreigabe wiederherstellen",
        "Gespeichertes Ergebnis" => "Live-Ergebnis speichern",
        "Ziel-Fall" => "Richtigen Ziel-Fall öffnen",
        "Feldinhalt" => "Live-Rückführung erneut übernehmen",
        "Paketnachweis" => "Paketdaten im Ziel-Fall ergänzen",
        "Erfolgsmarkierung" => "Erfolgsmarkierung fachlich klären",
        _ => "Abschlussabgleich nacharbeiten"
    };

    /// <summary>
    /// Uses the same area keys as the action mapping, with a generic goal for unknown areas.
    /// </summary>
    internal static string NachweiszielFuerAbschlussBereich(string bereich) => bereich switch
    {
        "Speicherprüfung" => "Grüne Live-Speicherprüfung mit direkter Speicherbarkeit.",
        "Gespeichertes Ergebnis" => "Gespeicherter Mehrstationsfall nach `Live-Ergebnis speichern`.",
        "Ziel-Fall" => "Gespeicherter Fall entspricht dem Live-Ziel-Fall.",
        "Feldinhalt" => "Beobachtung, Nachweis, Abweichung und Erfolgsmarkierung entsprechen dem Live-Entwurf.",
        "Paketnachweis" => "Paket-ID, ACK/NACK, Route/Hop und Archivnachweis sind im Ergebnis lesbar.",
        "Erfolgsmarkierung" => "Erfolg ist erst nach vollständigem Funknachweis bestätigt.",
        _ => "Offener Abschlussprüfpunkt ist nachvollziehbar belegt."
    };

    /// <summary>
    /// The blocking flag is forced on whenever IstSperre accepts the status, so a caller passing
    /// false cannot create a non-blocking blocked point.
    /// </summary>
    internal static FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt ErstelleLiveNachversuchpunkt(
        int nummer,
        string ziel,
        string status,
        string grund,
        string quelle,
        string nachweisziel,
        string naechsteAktion,
        string prioritaet,
        bool blockierend)
    {
        return new FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt(
            nummer,
            ziel,
            status,
            grund,
            quelle,
            nachweisziel,
            naechsteAktion,
            prioritaet,
            blockierend || IstSperre(status));
    }

    internal static string LiveNachversuchpunktSchluessel(FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt punkt)
    {
        // The "00" format pads to at least two digits: number 7 with source "Feldinhalt" gives
        // "07:Feldinhalt", while 123 stays "123".
        return $"{punkt.Nummer:00}:{punkt.Quelle}";
    }

    /// <summary>
    /// Maps the source to the UI field to open. Unknown sources fall back on the target text: one
    /// mentioning "Abweichung" goes to that field, all others to "Beobachtung".
    /// </summary>
    internal static string ZielEingabefeldFuerLiveNachversuchpunkt(FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt punkt)
    {
        return punkt.Quelle switch
        {
            "Gespeichertes Ergebnis" => "Live-Ergebnis speichern",
            "Ziel-Fall" => "Testfall-Auswahl",
            "Feldinhalt" => "Beobachtung",
            "Paketnachweis" => "Nachweis",
            "Erfolgsmarkierung" => "Erfolg bestätigt",
            "Speicherprüfung" => "Live-Übernahme/Speicherprüfung",
            _ => punkt.Ziel.Contains("Abweichung", StringComparison.OrdinalIgnoreCase) ? "Abweichung" : "Beobachtung"
        };
    }

    /// <summary>
    /// The field name, not the source, picks the template; fields without their own template reuse
    /// the point's next action.
    /// </summary>
    internal static string VorschlagstextFuerLiveNachversuchpunkt(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt punkt,
        string zielEingabefeld)
    {
        return zielEingabefeld switch
        {
            "Beobachtung" => $"Live-Nachversuch {punkt.Quelle}: {punkt.Grund} Ziel: {punkt.Nachweisziel}",
            "Nachweis" => $"Live-Nachversuch {punkt.Quelle}: Nachweis nachtragen. Erwartung: {punkt.Nachweisziel}",
            "Abweichung" => $"Live-Nachversuch {punkt.Quelle}: Abweichung dokumentieren. Grund: {punkt.Grund}",
            _ => $"Live-Nachversuch {punkt.Quelle}: {punkt.NaechsteAktion}"
        };
    }

    /// <summary>
    /// Fields without a fixed expectation, such as "Testfall-Auswahl", return the point's own
    /// evidence goal.
    /// </summary>
    internal static string ErwartungFuerZielEingabefeld(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt punkt,
        string zielEingabefeld)
    {
        return zielEingabefeld switch
        {
            "Beobachtung" => "Paket-ID, ACK/NACK, Gegenstation, Codec und bei Mesh-Fällen Route/Hop im Ziel-Feld.",
            "Nachweis" => "Paket-ID, Archiv/Paketmonitor/Screenshot und vollständige Funkspur mit ACK/NACK, Route/Hop, Gegenstation und Codec.",
            "Abweichung" => "Begründung ohne vorbereiteten Platzhaltertext.",
            "Erfolg bestätigt" => "Erfolgsmarkierung erst nach vollständigem ACK/NACK-, Route/Hop- und Archivnachweis.",
            "Live-Ergebnis speichern" => "Gespeichertes Mehrstations-Ergebnis muss dem aktuellen Ziel-Fall entsprechen.",
            "Live-Übernahme/Speicherprüfung" => "Live-Übernahme und Speicherprüfung müssen ohne Platzhalter und mit Pflichtfeldern grün sein.",
            _ => punkt.Nachweisziel
        };
    }

    /// <summary>
    /// A finished point gets the release text no matter which field it targets.
    /// </summary>
    internal static string FreigabehinweisFuerLiveNachversuchpunkt(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt punkt,
        string zielEingabefeld,
        bool istErledigt)
    {
        if (istErledigt)
        {
            return "Freigegeben: Punkt ist abgehakt; Live-Abschlussabgleich jetzt erneut prüfen.";
        }

        return zielEingabefeld switch
        {
            "Beobachtung" or "Nachweis" or "Abweichung" => $"Vor Erledigt prüft FunkBrücke das Ziel-Feld {zielEingabefeld} auf Platzhalter und echte Paketdaten.",
            "Erfolg bestätigt" => "Vor Erledigt prüft FunkBrücke die gesetzte Erfolgsmarkierung und die vollständige Funkspur.",
            "Live-Ergebnis speichern" => "Vor Erledigt prüft FunkBrücke, ob der aktuelle Ziel-Fall bereits gespeichert ist.",
            "Live-Übernahme/Speicherprüfung" => "Vor Erledigt prüft FunkBrücke Pflichtfelder, Platzhalterfreiheit und Speicherlage.",
            _ => $"Vor Erledigt prüft FunkBrücke das Bedienziel {zielEingabefeld} gegen den geöffneten Ziel-Fall."
        };
    }

    /// <summary>
    /// Covers exactly the seven values ZielEingabefeldFuerLiveNachversuchpunkt can return, so each
    /// of its results counts as operable.
    /// </summary>
    internal static bool IstBedienbaresZielEingabefeld(string zielEingabefeld)
    {
        return zielEingabefeld is "Beobachtung"
            or "Nachweis"
            or "Abweichung"
            or "Erfolg bestätigt"
            or "Testfall-Auswahl"
            or "Live-Ergebnis speichern"
            or "Live-Übernahme/Speicherprüfung";
    }

    /// <summary>
    /// Returns the first target whose name matches case-insensitively, or null if none matches.
    /// </summary>
    internal static FunkbrueckeBetaFeldversuchStartlaufUebernahmeziel? SucheUebernahmeziel(
        FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe hilfe,
        string zielname)
    {
        return hilfe.Ziele.FirstOrDefault(ziel => ziel.Ziel.Equals(zielname, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// All four conditions must hold: takeover is ready overall, the target exists, is not
    /// blocking, and its status is not a block.
    /// </summary>
    internal static bool IstUebernahmezielBereit(
        FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe hilfe,
        FunkbrueckeBetaFeldversuchStartlaufUebernahmeziel? ziel)
    {
        return hilfe.UebernahmeBereit &&
               ziel is not null &&
               !ziel.Blockierend &&
               !IstSperre(ziel.Status);
    }
}
