/*
 * Builds the readiness checks that gate a multi-station radio field trial: a start clearance from
 * a start protocol, report sections that flatten a clearance or a run into one text line, a
 * compact start status over several earlier checks, an export package check over release files,
 * and a six-step dry run. Each builder collects check points or steps that carry a status, folds
 * them with StrengsterStatus, counts them with IstWarnung and IstSperre, and takes its next action
 * from the first problem it finds. Results are meant to feed one another: the start status and the
 * export check are inputs to ErzeugeBetaProbelauf, and a clearance from
 * ErzeugeFeldversuchsStartfreigabe is what ErzeugeFeldversuchsStartfreigabeBerichtAbschnitt
 * renders. None of the methods here writes a field.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Turns a start protocol, the operator's confirmation flag, the start time and the call sign
    /// into a clearance with four fixed check points and up to two optional technical ones. The
    /// start counts as cleared only when the protocol itself releases the trial, the confirmation
    /// flag is set, and IstSperre does not flag the combined status. Missing time or call sign
    /// therefore withhold clearance only through the status they contribute.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchsStartfreigabe ErzeugeFeldversuchsStartfreigabe(
        FunkbrueckeBetaStartprotokoll startprotokoll,
        bool startprotokollBestaetigt,
        DateTimeOffset? startzeit,
        string? testleiterRufzeichen)
    {
        // The time is converted to UTC before formatting, so stations in different offsets read
        // the same moment. A null time yields placeholder text, and that text is also what the
        // result stores as Startzeit.
        var startzeitText = startzeit is { } bestaetigteStartzeit
            ? $"{bestaetigteStartzeit.ToUniversalTime():yyyy-MM-dd HH:mm:ss} UTC"
            : "noch nicht bestätigt";
        // The first point copies the protocol's own status, and its action is the protocol's
        // NaechsteAktion unless the protocol already releases the trial. The confirmation and
        // start-time points can only be "OK" or "Warnung". The call-sign point calls
        // StatusFuerPflichtangabe twice, once for its status and once to pick its action by
        // comparing against "OK".
        var punkte = new List<FunkbrueckeBetaFeldversuchsStartfreigabePruefpunkt>
        {
            new(
                "Startprotokoll",
                startprotokoll.Status,
                startprotokoll.Kurzfassung,
                "Die Startentscheidung darf keine Sperre enthalten.",
                startprotokoll.FeldversuchFreigegeben ? "Freigabezeile mit allen beteiligten Stationen abgleichen." : startprotokoll.NaechsteAktion),
            new(
                "Bewusste Bestätigung",
                startprotokollBestaetigt ? "OK" : "Warnung",
                startprotokollBestaetigt ? "Startprotokoll wurde bewusst bestätigt." : "Startprotokoll wurde noch nicht bewusst bestätigt.",
                "Die Testleitung muss die Freigabezeile vor dem Start bewusst abhaken.",
                startprotokollBestaetigt ? "Startzeit und beteiligte Stationen ansagen." : "Freigabezeile vorlesen und erst danach die Startbestätigung setzen."),
            new(
                "Startzeit",
                startzeit is null ? "Warnung" : "OK",
                $"Startzeit: {startzeitText}.",
                "Die bestätigte Startzeit muss im Startprotokoll sichtbar sein.",
                startzeit is null ? "Startfreigabe abhaken, damit die Startzeit festgehalten wird." : "Startzeit im Feldtestbericht sichern."),
            new(
                "Testleitung",
                StatusFuerPflichtangabe(testleiterRufzeichen),
                $"Testleitung: {BereinigeText(testleiterRufzeichen, "unbekannt")}.",
                "Ein Rufzeichen der Testleitung muss zur Freigabe gehören.",
                StatusFuerPflichtangabe(testleiterRufzeichen) == "OK" ? "Testleitung im Startprotokoll beibehalten." : "Rufzeichen der Testleitung eintragen.")
        };

        // The technical clearance becomes a point only when its text is non-blank and does not
        // contain "nicht separat belegt" (case-insensitive). The report builders use a fallback
        // text containing that phrase, so a placeholder is never turned into a check point.
        if (!string.IsNullOrWhiteSpace(startprotokoll.TechnischeStartfreigabe) &&
            !startprotokoll.TechnischeStartfreigabe.Contains("nicht separat belegt", StringComparison.OrdinalIgnoreCase))
        {
            // The status is read out of the free text itself, so the wording of
            // TechnischeStartfreigabe decides whether this point passes.
            var technikStatus = StatusAusBenanntemPrueftext(startprotokoll.TechnischeStartfreigabe);
            punkte.Add(new FunkbrueckeBetaFeldversuchsStartfreigabePruefpunkt(
                "Technische Startfreigabe",
                technikStatus,
                startprotokoll.TechnischeStartfreigabe,
                "CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren müssen vor dem ersten echten TX freigegeben sein.",
                technikStatus == "OK" ? "Technische Startfreigabe zusammen mit Startzeit ansagen." : "Technische Startfreigabe klären, bevor das Startprotokoll bestätigt wird."));
        }

        // Same filter as above for the pre-start dry run. When the text is missing or holds the
        // placeholder phrase, the clearance simply has one point fewer rather than a failing
        // point.
        if (!string.IsNullOrWhiteSpace(startprotokoll.TechnikVorstartProbelauf) &&
            !startprotokoll.TechnikVorstartProbelauf.Contains("nicht separat belegt", StringComparison.OrdinalIgnoreCase))
        {
            var vorstartStatus = StatusAusBenanntemPrueftext(startprotokoll.TechnikVorstartProbelauf);
            punkte.Add(new FunkbrueckeBetaFeldversuchsStartfreigabePruefpunkt(
                "Technik-Vorstart-Probelauf",
                vorstartStatus,
                startprotokoll.TechnikVorstartProbelauf,
                "Der letzte Technik-Trockenlauf muss ohne PTT und ohne Aussendung grün sein.",
                vorstartStatus == "OK" ? "Technik-Vorstart-Probelauf zusammen mit Startzeit ansagen." : "Technik-Vorstart-Probelauf klären, bevor die Startfreigabe gilt."));
        }

        // The overall status and both counts are taken over all points, including any optional
        // technical ones added above.
        var status = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        var freigegeben = startprotokoll.FeldversuchFreigegeben && startprotokollBestaetigt && !IstSperre(status);
        // Priority for the reported problem is: a blocked pre-start dry run, then any block in
        // list order, then a warning on the dry run, then any warning. Example: if "Startzeit"
        // warns and "Technik-Vorstart-Probelauf" warns, the dry run is named even though
        // "Startzeit" comes earlier in the list.
        var ersterProblempunkt = punkte.FirstOrDefault(punkt => punkt.Bereich.Equals("Technik-Vorstart-Probelauf", StringComparison.OrdinalIgnoreCase) && IstSperre(punkt.Status))
                                 ?? punkte.FirstOrDefault(punkt => IstSperre(punkt.Status))
                                 ?? punkte.FirstOrDefault(punkt => punkt.Bereich.Equals("Technik-Vorstart-Probelauf", StringComparison.OrdinalIgnoreCase) && IstWarnung(punkt.Status))
                                 ?? punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        // Prefixing the area name tells the reader which point the action belongs to, since the
        // action texts alone do not always say so.
        var naechsteAktion = ersterProblempunkt is null
            ? "Feldversuch starten, Startzeit ansagen und laufende Nachweise sichern."
            : $"{ersterProblempunkt.Bereich}: {ersterProblempunkt.NaechsteAktion}";

        // The OK count is total minus warnings minus blocks, so any status that neither IstWarnung
        // nor IstSperre flags counts as OK. Example: 6 points, 1 warning, 0 blocks gives "5/6 OK,
        // 1 Warnung(en), 0 Sperre(n)". The raw dry-run text is passed on so the report section can
        // show it.
        return new FunkbrueckeBetaFeldversuchsStartfreigabe(
            status,
            freigegeben,
            startzeitText,
            $"Feldversuchs-Startfreigabe: {punkte.Count - warnungen - sperren}/{punkte.Count} OK, {warnungen} Warnung(en), {sperren} Sperre(n), Start {(freigegeben ? "freigegeben" : "noch nicht freigegeben")}.",
            naechsteAktion,
            punkte,
            startprotokoll.TechnikVorstartProbelauf);
    }

    /// <summary>
    /// Renders a clearance as one report section. Each point appears as "area: status", joined with
    /// a middle dot in list order. The dry-run text goes through BereinigeText with a placeholder
    /// fallback, so the detail line always has a Vorstart entry.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchsStartfreigabeBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchsStartfreigabe startfreigabe)
    {
        var pruefpunkte = string.Join(" · ", startfreigabe.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));
        var vorstartProbelauf = BereinigeText(startfreigabe.TechnikVorstartProbelauf, "Technik-Vorstart-Probelauf nicht separat belegt.");
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuchs-Startfreigabe",
            startfreigabe.Status,
            startfreigabe.Kurzfassung,
            $"Startzeit {startfreigabe.Startzeit}; Start {(startfreigabe.StartFreigegeben ? "freigegeben" : "noch nicht freigegeben")}; Vorstart {vorstartProbelauf}; {pruefpunkte}.",
            startfreigabe.NaechsteAktion);
    }

    /// <summary>
    /// Renders a run the same way. Step numbers are padded to two digits, so step 3 appears as
    /// "03". The text for result takeover depends only on the ErgebnisuebernahmeFreigegeben flag,
    /// not on the run's status.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchsAblaufBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchsAblauf ablauf)
    {
        var schritte = string.Join(" · ", ablauf.Schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Bereich}: {schritt.Status}"));
        var ergebnisuebernahme = ablauf.ErgebnisuebernahmeFreigegeben ? "freigegeben" : "noch nicht freigegeben";
        var vorstartProbelauf = BereinigeText(ablauf.TechnikVorstartProbelauf, "Technik-Vorstart-Probelauf nicht separat belegt.");
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuchs-Ablauf",
            ablauf.Status,
            ablauf.Kurzfassung,
            $"Ergebnisübernahme {ergebnisuebernahme}; Vorstart {vorstartProbelauf}; {schritte}.",
            ablauf.NaechsteAktion);
    }

    /// <summary>
    /// Combines the start folder, trial run, organisation check, release check and open field data
    /// into one status, a three-way label, a short list of reasons and one next action. The dry run
    /// is optional.
    /// </summary>
    public static FunkbrueckeBetaStartstatus ErzeugeKompaktenStartstatus(
        FunkbrueckeBetaStartmappe startmappe,
        FunkbrueckeBetaFeldversuchDurchlauf durchlauf,
        FunkbrueckeBetaV090Organisationscheck organisationscheck,
        FunkbrueckeBetaReleasecheck releasecheck,
        FunkbrueckeBetaOffeneFeldtestdaten offeneFeldtestdaten,
        FunkbrueckeBetaTechnikVorstartProbelauf? technikVorstartProbelauf = null)
    {
        // A missing dry run is folded in as "OK", so leaving it out never makes the status
        // stricter.
        var status = StrengsterStatus(
            startmappe.Status,
            durchlauf.Status,
            organisationscheck.Status,
            releasecheck.Status,
            offeneFeldtestdaten.Status,
            technikVorstartProbelauf?.Status ?? "OK");
        // These exact labels are compared by ErzeugeBetaProbelauf against "gesperrt", so renaming
        // them changes how the dry run decides.
        var freigabe = IstSperre(status) ? "gesperrt" : IstWarnung(status) ? "warnend bereit" : "bereit";
        // Collects every non-OK entry from the start folder, organisation check, release check,
        // open field data and, if present, the dry run; the trial run adds only its status.
        // Entries are de-duplicated case-insensitively before the first four are kept.
        // Start-folder entries come first, so they can fill the quota and push out release or
        // dry-run reasons.
        var hauptgruende = startmappe.Eintraege.Where(eintrag => !eintrag.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)).Select(eintrag => $"{eintrag.Bereich}: {eintrag.Status}")
            .Concat(organisationscheck.Pruefpunkte.Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)).Select(punkt => $"{punkt.Bereich}: {punkt.Status}"))
            .Concat(releasecheck.Pruefpunkte.Where(punkt => !punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)).Select(punkt => $"{punkt.Bereich}: {punkt.Status}"))
            .Concat(offeneFeldtestdaten.Aufgaben.Where(aufgabe => !aufgabe.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)).Select(aufgabe => $"{aufgabe.Phase}: {aufgabe.Status}"))
            .Concat(technikVorstartProbelauf is not null && !technikVorstartProbelauf.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)
                ? [$"Technik-Vorstart-Probelauf: {technikVorstartProbelauf.Status}"]
                : Array.Empty<string>())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(4)
            .ToArray();
        var kurzfassung = hauptgruende.Length == 0
            ? "Keine offenen Hauptgründe."
            : string.Join(" · ", hauptgruende);
        // When the status is blocked, the dry run's action is used only if the dry run is itself
        // blocked; otherwise the start folder's action is used, even when the block came from the
        // release or organisation check. Warnings follow the same pattern, with the open field
        // data as the fallback.
        var naechsteAktion = IstSperre(status)
            ? technikVorstartProbelauf is not null && IstSperre(technikVorstartProbelauf.Status)
                ? technikVorstartProbelauf.NaechsteAktion
                : startmappe.NaechsteAktion
            : IstWarnung(status)
                ? technikVorstartProbelauf is not null && IstWarnung(technikVorstartProbelauf.Status)
                    ? technikVorstartProbelauf.NaechsteAktion
                : offeneFeldtestdaten.NaechsteAktion
                : "Beta-Start freigeben, Startzeit notieren und Generalprobe durchführen.";
        // The dry run has its own phrase in the headline so a reader can tell "not supplied" apart
        // from an actual status.
        var technikText = technikVorstartProbelauf is null
            ? "Technik-Vorstart nicht separat belegt"
            : $"Technik-Vorstart {technikVorstartProbelauf.Status}";

        return new FunkbrueckeBetaStartstatus(
            status,
            freigabe,
            $"Beta-Startstatus: {freigabe}. Startmappe {startmappe.Status}, Durchlauf {durchlauf.Status}, Organisation {organisationscheck.Status}, Releasecheck {releasecheck.Status}, {technikText}.",
            kurzfassung,
            naechsteAktion);
    }

    /// <summary>
    /// Checks eight release artefacts. Each caller-supplied text is mapped to a status by
    /// StatusAusText and also kept verbatim as the point's detail. The package counts as complete
    /// when no point is blocked, so warnings still leave it complete.
    /// </summary>
    public static FunkbrueckeBetaExportpaketPruefung ErzeugeExportpaketPruefung(
        string exeStatus,
        string bedienungsanleitungStatus,
        string changelogStatus,
        string fb1ProtokollStatus,
        string fb2ProtokollStatus,
        string downloadOrdnerStatus,
        string oldOrdnerStatus,
        string sha256Status)
    {
        var punkte = new[]
        {
            new FunkbrueckeBetaExportpaketPruefpunkt("Windows-EXE", StatusAusText(exeStatus), exeStatus, "Versionierte EXE und `latest`-EXE liegen im Download-Hauptordner.", "Windows-EXE veröffentlichen und `latest` aktualisieren."),
            new FunkbrueckeBetaExportpaketPruefpunkt("Bedienungsanleitung", StatusAusText(bedienungsanleitungStatus), bedienungsanleitungStatus, "Versionierte PDF und `latest`-PDF liegen im Download-Hauptordner.", "Bedienungsanleitung erzeugen und kopieren."),
            new FunkbrueckeBetaExportpaketPruefpunkt("Changelog", StatusAusText(changelogStatus), changelogStatus, "Changelog enthält die aktuelle Version und liegt im Download-Hauptordner.", "Changelog aktualisieren und kopieren."),
            new FunkbrueckeBetaExportpaketPruefpunkt("FB1-Mesh-Protokoll", StatusAusText(fb1ProtokollStatus), fb1ProtokollStatus, "Aktuelle FB1-/Mesh-Spezifikation liegt im Download-Hauptordner.", "FB1-/Mesh-Protokoll kopieren."),
            new FunkbrueckeBetaExportpaketPruefpunkt("FB2-Übertragung", StatusAusText(fb2ProtokollStatus), fb2ProtokollStatus, "Aktuelle FB2-Spezifikation liegt im Download-Hauptordner.", "FB2-Dokument kopieren."),
            new FunkbrueckeBetaExportpaketPruefpunkt("Download-Hauptordner", StatusAusText(downloadOrdnerStatus), downloadOrdnerStatus, "Im Hauptordner bleiben nur die aktuellen Dateien sichtbar.", "Alte versionierte Dateien nach `old` verschieben."),
            new FunkbrueckeBetaExportpaketPruefpunkt("old-Archiv", StatusAusText(oldOrdnerStatus), oldOrdnerStatus, "Ältere EXE- und PDF-Versionen liegen im Unterordner `old`.", "Archivordner prüfen und alte Dateien verschieben."),
            new FunkbrueckeBetaExportpaketPruefpunkt(".sha256-Freiheit", StatusAusText(sha256Status), sha256Status, "Im Downloadbereich werden keine `.sha256`-Dateien bereitgestellt.", ".sha256-Dateien entfernen und Releasewerkzeug prüfen.")
        };

        var status = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        // Blocked points are placed before warned ones, and the first of them, in declared order,
        // supplies the action, prefixed with its Datei. Example: if "Changelog" warns and
        // "old-Archiv" is blocked, the action names "old-Archiv".
        var naechsteAktion = punkte.Where(punkt => IstSperre(punkt.Status)).Concat(punkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => $"{punkt.Datei}: {punkt.NaechsteAktion}")
            .FirstOrDefault() ?? "Exportpaket ist vollständig; Downloadordner nach der Veröffentlichung kontrollieren.";

        // Completeness is judged on blocks alone, which is the PaketVollstaendig flag that
        // ErzeugeBetaProbelauf later checks.
        return new FunkbrueckeBetaExportpaketPruefung(
            status,
            sperren == 0,
            $"Exportpaket-Prüfer: {punkte.Length - warnungen - sperren}/{punkte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Builds a six-step rehearsal, each step tied to the status of one earlier check. The
    /// rehearsal counts as ready only if none of its own steps is blocked and the start status and
    /// export package allow it.
    /// </summary>
    public static FunkbrueckeBetaProbelauf ErzeugeBetaProbelauf(
        FunkbrueckeBetaStartmappe startmappe,
        FunkbrueckeBetaStartstatus startstatus,
        FunkbrueckeBetaOffeneFeldtestdaten offeneFeldtestdaten,
        FunkbrueckeBetaExportpaketPruefung exportpaketPruefung,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus)
    {
        // All guided test-mode steps are folded into one status for step 3; step 3's action comes
        // from the first step that is not "OK".
        var testphasenStatus = StrengsterStatus(testmodus.Select(schritt => schritt.Status).ToArray());
        // Steps 2 and 6 both take startstatus.Status, so a warning or block there is counted twice
        // in the totals below. Their actions switch on the label "gesperrt" rather than on the
        // status.
        var schritte = new[]
        {
            new FunkbrueckeBetaProbelaufSchritt(1, "Rollen und Frequenz", "Leitstation", "Startmappe öffnen, Rollen, Frequenz, Betriebsart, Profil und Leistung vorlesen.", "Alle Stationen bestätigen denselben Startstand.", startmappe.Status, startmappe.StartmappeBereit ? "Startstand mit Uhrzeit notieren." : startmappe.NaechsteAktion),
            new FunkbrueckeBetaProbelaufSchritt(2, "Abbruch und Kanal", "Testleitung", "Abbruchwort, Not-Aus, PTT-Sicherheit, Kanalprüfung und FB1-Horchfenster bestätigen.", "Senden bleibt bis zur echten Freigabe kontrolliert.", startstatus.Status, startstatus.Freigabe == "gesperrt" ? startstatus.NaechsteAktion : "Abbruchwort im Bericht ablegen."),
            new FunkbrueckeBetaProbelaufSchritt(3, "Testphasen", "Station A/B/C", "Geführten Testmodus trocken durchgehen und pro Phase das Erfolgskriterium nennen.", "Zwei-Stationen-FB1, Mesh, Datei/Resume, Neustart und Abschluss sind verstanden.", testphasenStatus, testmodus.FirstOrDefault(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion ?? "Testphasen in Reihenfolge starten."),
            new FunkbrueckeBetaProbelaufSchritt(4, "Offene Feldtestdaten", "alle Stationen", "Offene Mess- und Nachweispunkte nach Station, Phase und Pflichtnachweis verteilen.", "Jeder offene Punkt hat eine zuständige Station oder die Testleitung.", offeneFeldtestdaten.Status, offeneFeldtestdaten.Aufgaben.Count == 0 ? "Keine offenen Feldtestdaten." : offeneFeldtestdaten.NaechsteAktion),
            new FunkbrueckeBetaProbelaufSchritt(5, "Exportpaket", "Leitstation", "EXE, Bedienungsanleitung, Changelog, FB1-/FB2-Doku, `old`-Archiv und `.sha256`-Freiheit prüfen.", "Der Downloadbereich kann nach dem Versuch sauber aktualisiert werden.", exportpaketPruefung.Status, exportpaketPruefung.PaketVollstaendig ? "Exportpaket nach dem Versuch erneut erzeugen." : exportpaketPruefung.NaechsteAktion),
            new FunkbrueckeBetaProbelaufSchritt(6, "Startentscheidung", "Testleitung", "Kompakten Startstatus vorlesen und entscheiden: bereit, warnend bereit oder gesperrt.", "Die Entscheidung passt zu Startmappe, Releasecheck und offenen Feldtestdaten.", startstatus.Status, startstatus.Freigabe == "gesperrt" ? startstatus.NaechsteAktion : "Startentscheidung mit Rufzeichen und Zeitpunkt protokollieren.")
        };

        var status = StrengsterStatus(schritte.Select(schritt => schritt.Status).ToArray());
        var warnungen = schritte.Count(schritt => IstWarnung(schritt.Status));
        var sperren = schritte.Count(schritt => IstSperre(schritt.Status));
        // As in the export check, the first blocked step wins over any warned step, and the action
        // is prefixed with the step's Phase.
        var naechsteAktion = schritte.Where(schritt => IstSperre(schritt.Status)).Concat(schritte.Where(schritt => IstWarnung(schritt.Status)))
            .Select(schritt => $"{schritt.Phase}: {schritt.NaechsteAktion}")
            .FirstOrDefault() ?? "Generalprobe abschließen, echte Funkstrecke starten und Nachweise laufend sichern.";

        // Readiness needs no blocked step, a start label other than "gesperrt", and a complete
        // export package. The last two are checked directly, not only through the step statuses.
        return new FunkbrueckeBetaProbelauf(
            status,
            sperren == 0 && startstatus.Freigabe != "gesperrt" && exportpaketPruefung.PaketVollstaendig,
            $"Beta-Probelauf: {schritte.Length - warnungen - sperren}/{schritte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), Startstatus {startstatus.Freigabe}.",
            naechsteAktion,
            schritte);
    }
}
