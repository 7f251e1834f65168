/*
 * Derives the status values "OK", "Warnung" and "Sperre" for the beta start decision from free
 * text, and builds one radio-trace record per multi-station test case. IstSperre and IstWarnung
 * classify text by keyword and underlie almost every other helper. StrengsterStatus merges several
 * statuses so that Sperre beats Warnung and Warnung beats OK. The freeze-state checks look up one
 * area across start folder, cross-check and report, then merge the statuses and texts they find.
 * ErzeugeFunkspur runs the mandatory-field check, joins the case texts and pulls packet, ACK,
 * route, station, codec and archive markers from that joined string.
 */
using System.Text.RegularExpressions;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    private static FunkbrueckeBetaStartentscheidungsPunkt PruefeStartentscheidungProtokollEinfrierstand(
        FunkbrueckeBetaStartmappe startmappe,
        FunkbrueckeBetaStartmappenGegenpruefung gegenpruefung,
        FunkbrueckeFeldtestBerichtPruefung berichtPruefung)
    {
        var startmappeEintrag = startmappe.Eintraege.FirstOrDefault(eintrag => eintrag.Bereich.Equals("FB2-/Mesh-Einfrierstand", StringComparison.OrdinalIgnoreCase));
        var gegenpruefpunkt = gegenpruefung.Pruefpunkte.FirstOrDefault(punkt => punkt.Bereich.Equals("FB2-/Mesh-Einfrierstand", StringComparison.OrdinalIgnoreCase));
        var berichtPruefpunkt = berichtPruefung.Pruefpunkte.FirstOrDefault(punkt => punkt.Bereich.Equals("Nachweis: FB2-/Mesh-Einfrierstand", StringComparison.OrdinalIgnoreCase));

        // If none of the three sources mentions the area, the method returns null instead of an
        // all-OK point.
        if (startmappeEintrag is null && gegenpruefpunkt is null && berichtPruefpunkt is null)
        {
            return null;
        }

        // A missing source counts as "OK", so it cannot make the result stricter. For example,
        // start folder "Warnung", no cross-check and report "Sperre" gives "Sperre".
        var status = StrengsterStatus(
            startmappeEintrag?.Status ?? "OK",
            gegenpruefpunkt?.Status ?? "OK",
            berichtPruefpunkt?.Status ?? "OK");
        // Missing sources become empty strings, and the filter drops them so no stray separators
        // appear. With only cross-check and report present, the result is "Gegenprüfung: … ·
        // Bericht: …".
        var befund = string.Join(" · ", new[]
        {
            startmappeEintrag is null ? "" : $"Startmappe: {startmappeEintrag.Inhalt}",
            gegenpruefpunkt is null ? "" : $"Gegenprüfung: {gegenpruefpunkt.Befund}",
            berichtPruefpunkt is null ? "" : $"Bericht: {berichtPruefpunkt.Hinweis}"
        }.Where(text => !string.IsNullOrWhiteSpace(text)));
        // When the status is not OK, the next action comes from the first source that has one, in
        // the order start folder, cross-check, report. That is not necessarily the source that
        // caused the strictest status. If all three are absent or null, a fixed text is used.
        var naechsteAktion = status == "OK"
            ? "Einfrierstand in Startentscheidung, Startmappe und Bericht gemeinsam archivieren."
            : startmappeEintrag?.NaechsteAktion
              ?? gegenpruefpunkt?.NaechsteAktion
              ?? berichtPruefpunkt?.NaechsteAktion
              ?? "Einfrierstand prüfen.";

        return new FunkbrueckeBetaStartentscheidungsPunkt(
            "FB2-/Mesh-Einfrierstand",
            status,
            befund,
            "FB1-Rahmen, Kanalzugriff und bekannte Mesh-Nutzlastarten müssen eingefroren, Routing und Resume als feldtestoffen sowie FB2/OFDM als Labor gesperrt belegt sein.",
            naechsteAktion);
    }

    /// <summary>
    /// Uses the same lookup, merge and next-action selection as the freeze-state check, but with
    /// its own area key, report key, requirement text and OK action.
    /// </summary>
    private static FunkbrueckeBetaStartentscheidungsPunkt PruefeStartentscheidungFeldtestoffenVorpruefung(
        FunkbrueckeBetaStartmappe startmappe,
        FunkbrueckeBetaStartmappenGegenpruefung gegenpruefung,
        FunkbrueckeFeldtestBerichtPruefung berichtPruefung)
    {
        var startmappeEintrag = startmappe.Eintraege.FirstOrDefault(eintrag => eintrag.Bereich.Equals("Feldtestoffene Einfrierpunkte", StringComparison.OrdinalIgnoreCase));
        var gegenpruefpunkt = gegenpruefung.Pruefpunkte.FirstOrDefault(punkt => punkt.Bereich.Equals("Feldtestoffene Einfrierpunkte", StringComparison.OrdinalIgnoreCase));
        var berichtPruefpunkt = berichtPruefung.Pruefpunkte.FirstOrDefault(punkt => punkt.Bereich.Equals("Nachweis: Feldtestoffene Einfrierpunkte", StringComparison.OrdinalIgnoreCase));

        if (startmappeEintrag is null && gegenpruefpunkt is null && berichtPruefpunkt is null)
        {
            return null;
        }

        var status = StrengsterStatus(
            startmappeEintrag?.Status ?? "OK",
            gegenpruefpunkt?.Status ?? "OK",
            berichtPruefpunkt?.Status ?? "OK");
        var befund = string.Join(" · ", new[]
        {
            startmappeEintrag is null ? "" : $"Startmappe: {startmappeEintrag.Inhalt}",
            gegenpruefpunkt is null ? "" : $"Gegenprüfung: {gegenpruefpunkt.Befund}",
            berichtPruefpunkt is null ? "" : $"Bericht: {berichtPruefpunkt.Hinweis}"
        }.Where(text => !string.IsNullOrWhiteSpace(text)));
        var naechsteAktion = status == "OK"
            ? "Feldtestoffen-Vorprüfung in Startentscheidung und Bericht mitführen."
            : startmappeEintrag?.NaechsteAktion
              ?? gegenpruefpunkt?.NaechsteAktion
              ?? berichtPruefpunkt?.NaechsteAktion
              ?? "Feldtestoffen-Vorprüfung prüfen.";

        return new FunkbrueckeBetaStartentscheidungsPunkt(
            "Feldtestoffene Einfrierpunkte",
            status,
            befund,
            "Routing sowie Datei/NACK/Resume müssen vor dem ersten echten Mehrstationsversuch als konkrete Pflichtnachweise vorbereitet sein.",
            naechsteAktion);
    }

    /// <summary>
    /// Chooses the point to act on first. Blocks come before warnings. Within each level,
    /// "Technik-Vorstart-Probelauf" wins, then "Technische Startfreigabe", then the first point in
    /// list order. For the list [A Warnung, Technische Startfreigabe Warnung, B Sperre], the result
    /// is B. If no point blocks or warns, the result is null.
    /// </summary>
    private static FunkbrueckeBetaStartentscheidungsPunkt ErmittleErstenOffenenStartentscheidungsPunkt(
        IReadOnlyList<FunkbrueckeBetaStartentscheidungsPunkt> pruefpunkte)
    {
        return pruefpunkte.FirstOrDefault(punkt =>
                   punkt.Bereich.Equals("Technik-Vorstart-Probelauf", StringComparison.OrdinalIgnoreCase)
                   && IstSperre(punkt.Status))
               ?? pruefpunkte.FirstOrDefault(punkt =>
                   punkt.Bereich.Equals("Technische Startfreigabe", StringComparison.OrdinalIgnoreCase)
                   && IstSperre(punkt.Status))
               ?? pruefpunkte.FirstOrDefault(punkt => IstSperre(punkt.Status))
               ?? pruefpunkte.FirstOrDefault(punkt =>
                   punkt.Bereich.Equals("Technik-Vorstart-Probelauf", StringComparison.OrdinalIgnoreCase)
                   && IstWarnung(punkt.Status))
               ?? pruefpunkte.FirstOrDefault(punkt =>
                   punkt.Bereich.Equals("Technische Startfreigabe", StringComparison.OrdinalIgnoreCase)
                   && IstWarnung(punkt.Status))
               ?? pruefpunkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
    }

    private static FunkbrueckeBetaStartentscheidungsPunkt PruefeStartentscheidungMehrstationsdaten(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        // A case counts as OK only if its status is exactly "OK", ignoring case. A case counts as
        // blocked if its status contains a block keyword. A status such as "Warnung" counts as
        // neither.
        var okAnzahl = mehrstationsBewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var sperrAnzahl = mehrstationsBewertungen.Count(bewertung => IstSperre(bewertung.Gesamtstatus));
        // Any blocked case blocks the whole point. Otherwise two or more OK cases are needed.
        // Traces: no evaluations gives Sperre; one OK gives Warnung; three OK plus one Warnung
        // gives OK; two OK plus one Sperre gives Sperre.
        var status = sperrAnzahl > 0
            ? "Sperre"
            : okAnzahl >= 2
                ? "OK"
                : okAnzahl > 0
                    ? "Warnung"
                    : "Sperre";
        // Takes the next action of the first non-OK case and prefixes its case number as two
        // digits, for example "Fall 03: …". With a single OK case and nothing else, no non-OK case
        // exists, so the fixed fallback applies.
        var naechsteAktion = status == "OK"
            ? "Mindestens zwei gespeicherte Mehrstationsfälle als Beta-Nachweis verwenden."
            : mehrstationsBewertungen
                  .Where(bewertung => !bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase))
                  .Select(bewertung => $"Fall {bewertung.Fall.Nummer:00}: {bewertung.NaechsteAktion}")
                  .FirstOrDefault()
              ?? "Mehrstations-Testfälle durchführen und speichern.";

        return new FunkbrueckeBetaStartentscheidungsPunkt(
            "Gespeicherte Mehrstationsdaten",
            status,
            $"{okAnzahl}/{mehrstationsBewertungen.Count} Mehrstationsfall/Mehrstationsfälle OK.",
            "Mindestens zwei gespeicherte echte Mehrstationsfälle sind Pflicht für die v0.9.x-Feldversuchsfreigabe.",
            naechsteAktion);
    }

    /// <summary>
    /// Block keywords are checked first. After that, empty text or a placeholder phrase gives
    /// Warnung. These are substring tests, so any word that contains "offen", such as "offene",
    /// also triggers Warnung.
    /// </summary>
    private static string StatusFuerPflichtangabe(string text)
    {
        if (IstSperre(text))
        {
            return "Sperre";
        }

        return string.IsNullOrWhiteSpace(text)
               || text.Contains("unbekannt", StringComparison.OrdinalIgnoreCase)
               || text.Contains("noch kein", StringComparison.OrdinalIgnoreCase)
               || text.Contains("noch nicht", StringComparison.OrdinalIgnoreCase)
               || text.Contains("offen", StringComparison.OrdinalIgnoreCase)
               || text.Contains("fehlt", StringComparison.OrdinalIgnoreCase)
            ? "Warnung"
            : "OK";
    }

    /// <summary>
    /// Returns the trimmed text, or the fallback when the text is null, empty or whitespace.
    /// </summary>
    private static string BereinigeText(string text, string fallback) => string.IsNullOrWhiteSpace(text) ? fallback : text.Trim();

    /// <summary>
    /// Placeholder and block checks run first. A participant field that passes them still needs at
    /// least two named entries to be OK.
    /// </summary>
    private static string StatusFuerTeilnehmer(string teilnehmer)
    {
        var statusPflicht = StatusFuerPflichtangabe(teilnehmer);
        if (statusPflicht != "OK")
        {
            return statusPflicht;
        }

        // Participants may be separated by commas, semicolons, middle dots or line breaks.
        var teilnehmerTrenner = new[] { ',', ';', '·', '\n', '\r' };
        // Entries with no letter or digit, such as a lone "-", are not counted. "Station A;
        // Station B" counts 2 and gives OK. "Station A" counts 1 and gives Warnung.
        var teilnehmerAnzahl = teilnehmer
            .Split(teilnehmerTrenner, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(eintrag => eintrag.Any(char.IsDigit) || eintrag.Any(char.IsLetter))
            .ToArray()
            .Length;

        return teilnehmerAnzahl >= 2
            ? "OK"
            : "Warnung";
    }

    private static string StatusFuerTestfreigabe(string testfreigabe)
    {
        if (IstSperre(testfreigabe)
            || string.IsNullOrWhiteSpace(testfreigabe)
            || testfreigabe.Contains("keine Freigabe", StringComparison.OrdinalIgnoreCase)
            || testfreigabe.Contains("nicht freigegeben", StringComparison.OrdinalIgnoreCase)
            || testfreigabe.Contains("Freigabe offen", StringComparison.OrdinalIgnoreCase)
            || testfreigabe.Contains("Testfreigabe offen", StringComparison.OrdinalIgnoreCase))
        {
            return "Sperre";
        }

        // Both the umlaut and the ASCII spelling of "bestätigt" are accepted. Any other non-empty
        // text without a block keyword gives Warnung.
        if (testfreigabe.Contains("freigegeben", StringComparison.OrdinalIgnoreCase)
            || testfreigabe.Contains("bestätigt", StringComparison.OrdinalIgnoreCase)
            || testfreigabe.Contains("bestaetigt", StringComparison.OrdinalIgnoreCase))
        {
            return "OK";
        }

        return "Warnung";
    }

    private static string StatusFuerOffeneAufgaben(
        string offeneAufgaben,
        FunkbrueckeBetaStartpaket startpaket,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus)
    {
        // Only the start package and the test-mode steps can block. An empty step list merges to
        // "OK".
        var status = StrengsterStatus(
            startpaket.Status,
            StrengsterStatus(testmodus.Select(schritt => schritt.Status).ToArray()));

        if (IstSperre(status))
        {
            return "Sperre";
        }

        // The open-tasks text is checked only for warning keywords, so at most it raises the
        // result to Warnung.
        return IstWarnung(status) || IstWarnung(offeneAufgaben)
            ? "Warnung"
            : "OK";
    }

    /// <summary>
    /// Block keywords win over warning keywords. Text matching neither gives OK.
    /// </summary>
    private static string StatusAusText(string text)
    {
        if (IstSperre(text))
        {
            return "Sperre";
        }

        return IstWarnung(text) ? "Warnung" : "OK";
    }

    private static string StatusAusTechnischemText(string text)
    {
        var normalisiert = text.TrimStart();
        // An explicit status label at the start of the text overrides the keyword search. "OK:
        // behoben, kein Fehler mehr" gives OK, although IstSperre would match "Fehler" in it.
        if (normalisiert.StartsWith("OK:", StringComparison.OrdinalIgnoreCase) || normalisiert.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            return "OK";
        }

        if (normalisiert.StartsWith("Sperre:", StringComparison.OrdinalIgnoreCase) ||
            normalisiert.Equals("Sperre", StringComparison.OrdinalIgnoreCase))
        {
            return "Sperre";
        }

        if (normalisiert.StartsWith("Warnung:", StringComparison.OrdinalIgnoreCase) ||
            normalisiert.Equals("Warnung", StringComparison.OrdinalIgnoreCase))
        {
            return "Warnung";
        }

        // If no leading label is present, the result falls back to the keyword classification of
        // the original text.
        return StatusAusText(text);
    }

    private static string StatusAusBenanntemPrueftext(string text)
    {
        var normalisiert = text.TrimStart();
        // Labels are also recognised after a space anywhere in the text, as in "Probelauf OK: …".
        // OK is tested before Sperre and Warnung, so a text containing both " OK:" and " Sperre:"
        // gives OK.
        if (normalisiert.StartsWith("OK:", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Contains(" OK:", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            return "OK";
        }

        if (normalisiert.StartsWith("Sperre:", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Contains(" Sperre:", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Equals("Sperre", StringComparison.OrdinalIgnoreCase))
        {
            return "Sperre";
        }

        if (normalisiert.StartsWith("Warnung:", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Contains(" Warnung:", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Equals("Warnung", StringComparison.OrdinalIgnoreCase))
        {
            return "Warnung";
        }

        return StatusAusText(text);
    }

    /// <summary>
    /// Sperre beats Warnung, and Warnung beats OK. With no values at all, or with values that match
    /// no keyword, the result is "OK".
    /// </summary>
    private static string StrengsterStatus(params string[] statuswerte)
    {
        if (statuswerte.Any(IstSperre))
        {
            return "Sperre";
        }

        return statuswerte.Any(IstWarnung) ? "Warnung" : "OK";
    }

    private static bool IstDurchFunkspurLoesbar(string status)
    {
        // Only these two exact phrases count, ignoring case and with no trimming.
        return status.Equals("lösbar", StringComparison.OrdinalIgnoreCase)
               || status.Equals("teilweise lösbar", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstFunkspurBezogenerReleasepunkt(string bereich)
    {
        // The result is true only for these four area names, matched exactly and ignoring case.
        return bereich.Equals("Echte Funknachweise", StringComparison.OrdinalIgnoreCase)
               || bereich.Equals("Funkspur-Nacharbeit", StringComparison.OrdinalIgnoreCase)
               || bereich.Equals("Feldteamfreigabe", StringComparison.OrdinalIgnoreCase)
               || bereich.Equals("Nachweispaket", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstGleichesRufzeichen(string links, string rechts)
    {
        return NormalisiereRufzeichen(links).Equals(NormalisiereRufzeichen(rechts), StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalisiereRufzeichen(string rufzeichen)
    {
        // Callsigns are compared after trimming and invariant upper-casing. Null and whitespace
        // both normalise to empty, so two blank callsigns compare as equal.
        return string.IsNullOrWhiteSpace(rufzeichen)
            ? string.Empty
            : rufzeichen.Trim().ToUpperInvariant();
    }

    private static bool IstSperre(string text)
    {
        // Negated phrases are removed before searching for "Sperre", so texts such as "ohne
        // Sperren" or "0 Sperre(n)" do not block.
        var bereinigt = text
            .Replace("ohne Sperren", "", StringComparison.OrdinalIgnoreCase)
            .Replace("ohne Sperre", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 Sperre(n)", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 Sperren", "", StringComparison.OrdinalIgnoreCase);

        // "Fehler" is searched in the unmodified text without those exceptions, so any mention of
        // it blocks.
        return bereinigt.Contains("Sperre", StringComparison.OrdinalIgnoreCase)
               || text.Contains("Fehler", StringComparison.OrdinalIgnoreCase)
               || text.Contains("Sicherheitsfehler", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IstWarnung(string text)
    {
        // Zero counts are removed before the keyword search. "0 Warnungen, 0 offen" therefore
        // gives false, while "2 Warnungen" gives true.
        var bereinigt = text
            .Replace("0 Warnung(en)", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 Warnungen", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 Warnung", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 offen oder auffällig", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 offen", "", StringComparison.OrdinalIgnoreCase);

        // Besides "Warnung" and "offen", the words "bereit", "wartet", "fehlt", "noch kein" and
        // "noch nicht" in the original text also count as warnings.
        return bereinigt.Contains("Warnung", StringComparison.OrdinalIgnoreCase)
               || bereinigt.Contains("offen", StringComparison.OrdinalIgnoreCase)
               || text.Contains("bereit", StringComparison.OrdinalIgnoreCase)
               || text.Contains("wartet", StringComparison.OrdinalIgnoreCase)
               || text.Contains("fehlt", StringComparison.OrdinalIgnoreCase)
               || text.Contains("noch kein", StringComparison.OrdinalIgnoreCase)
               || text.Contains("noch nicht", StringComparison.OrdinalIgnoreCase);
    }

    private static string StatusFuerNachweisquelle(string quelle)
    {
        if (IstSperre(quelle))
        {
            return "Sperre";
        }

        // Unlike StatusFuerPflichtangabe, "noch kein" and "noch nicht" count only at the start of
        // the text, and "unbekannt" does not count as a warning.
        if (string.IsNullOrWhiteSpace(quelle)
            || quelle.StartsWith("noch kein", StringComparison.OrdinalIgnoreCase)
            || quelle.StartsWith("noch nicht", StringComparison.OrdinalIgnoreCase)
            || quelle.Contains("offen", StringComparison.OrdinalIgnoreCase)
            || quelle.Contains("fehlt", StringComparison.OrdinalIgnoreCase))
        {
            return "Warnung";
        }

        return "OK";
    }

    private static FunkbrueckeBetaFunkspur ErzeugeFunkspur(FunkbrueckeMehrstationsFeldtestBewertung bewertung)
    {
        if (bewertung.Ergebnis is null)
        {
            // When no result is recorded, the mandatory-field check runs against an empty result
            // with success unconfirmed. This shows which fields the case requires.
            var leerePflichtfeldPruefung = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(
                bewertung.Fall,
                new FunkbrueckeMehrstationsFeldtestErgebnis(bewertung.Fall.Nummer, "", "", "", false));

            return new FunkbrueckeBetaFunkspur(
                bewertung.Fall.Nummer,
                bewertung.Fall.Name,
                "offen",
                FormatierePflichtfeldKurzstatus(leerePflichtfeldPruefung),
                "offen",
                IstPflichtfeldVorhanden(leerePflichtfeldPruefung, "ACK", "NACK", "Resume") ? "offen" : "nicht erforderlich",
                IstPflichtfeldVorhanden(leerePflichtfeldPruefung, "Route", "Hop") ? "offen" : "nicht erforderlich",
                "offen",
                "offen",
                "offen",
                "Noch kein echter Funkdurchlauf zu diesem Fall erfasst. " + FormatierePflichtfeldBefund(leerePflichtfeldPruefung),
                leerePflichtfeldPruefung.NaechsteAktion);
        }

        var pflichtfeldPruefung = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(
            bewertung.Fall,
            bewertung.Ergebnis);
        // The case name and the three result texts are joined with spaces, and every extractor
        // searches this one string. A keyword in the case name alone therefore counts as found: a
        // name containing "Route" makes the route column read "Route/Hop genannt".
        var messtext = string.Join(" ", new[]
        {
            bewertung.Fall.Name,
            bewertung.Ergebnis.Beobachtung,
            bewertung.Ergebnis.Nachweis,
            bewertung.Ergebnis.Abweichung
        });
        var paket = ExtrahierePaketKennung(messtext);
        var ack = IstPflichtfeldVorhanden(pflichtfeldPruefung, "ACK", "NACK", "Resume")
            ? ExtrahiereAck(messtext)
            : "nicht erforderlich";
        var route = IstPflichtfeldVorhanden(pflichtfeldPruefung, "Route", "Hop")
            ? ExtrahiereRoute(messtext, true)
            : "nicht erforderlich";
        var gegenstation = ExtrahiereGegenstation(messtext);
        var codec = ExtrahiereCodec(messtext);
        var archiv = ExtrahiereArchivnachweis(messtext);
        // Sperre follows the overall status. Otherwise the result is OK only if success is
        // confirmed, the overall status is exactly "OK" and the mandatory-field check is exactly
        // "OK". Anything else gives Warnung.
        var status = IstSperre(bewertung.Gesamtstatus)
            ? "Sperre"
            : !bewertung.Ergebnis.ErfolgBestaetigt
              || !bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase)
              || !pflichtfeldPruefung.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)
                ? "Warnung"
                : "OK";
        // For a warning, unconfirmed success takes priority over the next action from the
        // mandatory-field check.
        var naechsteAktion = status switch
        {
            "OK" => "Funkspur mit Feldtestbericht und Archivexport sichern.",
            "Sperre" => "Sperrende Abweichung klären, bevor der Funkdurchlauf als Beta-Nachweis zählt.",
            _ when !bewertung.Ergebnis.ErfolgBestaetigt => "Erfolgskriterium prüfen und den Funkdurchlauf erst danach bestätigen.",
            _ => pflichtfeldPruefung.NaechsteAktion
        };

        return new FunkbrueckeBetaFunkspur(
            bewertung.Fall.Nummer,
            bewertung.Fall.Name,
            status,
            FormatierePflichtfeldKurzstatus(pflichtfeldPruefung),
            paket,
            ack,
            route,
            gegenstation,
            codec,
            archiv,
            $"Paket-ID {paket}; {ack}; Route {route}; Gegenstation {gegenstation}; Codec {codec}; Archiv {archiv}. {FormatierePflichtfeldBefund(pflichtfeldPruefung)}",
            naechsteAktion);
    }

    /// <summary>
    /// Field names are matched by substring, ignoring case. A field named "NACK" therefore also
    /// matches the part "ACK".
    /// </summary>
    private static bool IstPflichtfeldVorhanden(FunkbrueckeMehrstationsPflichtfeldPruefung pruefung, params string[] namensteile)
        => pruefung.Felder.Any(feld => namensteile.Any(namensteil => feld.Name.Contains(namensteil, StringComparison.OrdinalIgnoreCase)));

    private static string FormatierePflichtfeldKurzstatus(FunkbrueckeMehrstationsPflichtfeldPruefung pruefung)
    {
        // Lists the field names whose status is not exactly OK. The fulfilled and total counts are
        // taken from the check as given, not recounted here. Example output: "Pflichtfelder 2/3:
        // offen: Route".
        var offene = pruefung.Felder.Where(feld => !feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)).Select(feld => feld.Name).ToArray();
        var offeneBefund = offene.Length == 0 ? "vollständig" : "offen: " + string.Join(", ", offene);
        return $"Pflichtfelder {pruefung.Erfuellt}/{pruefung.Gesamt}: {offeneBefund}";
    }

    private static string FormatierePflichtfeldBefund(FunkbrueckeMehrstationsPflichtfeldPruefung pruefung)
    {
        // Each field appears as name=Fundstelle after the short status, inside parentheses and
        // ending with a full stop.
        var eintraege = pruefung.Felder
            .Select(feld => $"{feld.Name}={feld.Fundstelle}")
            .ToArray();
        return FormatierePflichtfeldKurzstatus(pruefung) + " (" + string.Join(", ", eintraege) + ").";
    }

    private static string ExtrahierePaketKennung(string text)
    {
        Match treffer = PaketKennungRegex.Match(text);
        // Group 1 of the regex is accepted only if it still contains a digit after surrounding
        // spaces and punctuation are trimmed.
        if (treffer.Success && !string.IsNullOrWhiteSpace(treffer.Groups[1].Value))
        {
            var roherWert = treffer.Groups[1].Value.Trim(' ', '.', ',', ';');
            if (!string.IsNullOrWhiteSpace(roherWert)
                && roherWert.Any(char.IsDigit))
            {
                return roherWert;
            }
        }

        // Without a usable value, a mere mention of a packet ID or sequence yields "genannt". No
        // mention yields "offen".
        return text.Contains("Paket-ID", StringComparison.OrdinalIgnoreCase)
               || text.Contains("Paket ID", StringComparison.OrdinalIgnoreCase)
               || text.Contains("Sequenz", StringComparison.OrdinalIgnoreCase)
            ? "genannt"
            : "offen";
    }

    private static string ExtrahiereAck(string text)
    {
        // The most specific markers are tested first because "Mesh-ACK" and "NACK" both contain
        // "ACK". "NACK für Block" gives "NACK/Resume genannt", not "ACK genannt".
        if (text.Contains("Mesh-ACK", StringComparison.OrdinalIgnoreCase))
        {
            return "Mesh-ACK genannt";
        }

        if (text.Contains("NACK", StringComparison.OrdinalIgnoreCase)
            || text.Contains("Resume", StringComparison.OrdinalIgnoreCase))
        {
            return "NACK/Resume genannt";
        }

        return text.Contains("ACK", StringComparison.OrdinalIgnoreCase)
            ? "ACK genannt"
            : "offen";
    }

    private static string ExtrahiereRoute(string text, bool routeErforderlich)
    {
        if (!routeErforderlich)
        {
            return "nicht erforderlich";
        }

        // The arrow "->" is matched ordinally. The words are matched ignoring case. Any one of the
        // four markers counts as a named route.
        return text.Contains("Route", StringComparison.OrdinalIgnoreCase)
               || text.Contains("->", StringComparison.Ordinal)
               || text.Contains("Hop", StringComparison.OrdinalIgnoreCase)
               || text.Contains("Weiterleitung", StringComparison.OrdinalIgnoreCase)
            ? "Route/Hop genannt"
            : "offen";
    }
}
