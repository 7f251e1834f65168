/*
 * Builds the beta start decision for a multi-station field test out of status texts and counters.
 * ErzeugeStartcheck folds the frequency, rig, audio/channel, route, resume, traffic-light and
 * evidence states into one check, and ErzeugeTestmodus turns that check plus an evidence package
 * into an eight-step plan. ErzeugeStartpaket needs the results of both, plus a resume check, so
 * callers must build them first. ErzeugeWiederaufnahmePruefung is called inside the start check
 * and the test mode and can also be called on its own. Every builder follows the same pattern:
 * take the StrengsterStatus of all its points, count warnings and blocks, and pick the next action
 * from the first block, else the first warning, else a fixed default text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zusätzliche Beta-Sicht für zwei reale Stationen und die abschließende Start-/Abnahmeentscheidung.
/// Die Klasse bewertet ausschließlich vorhandene Zustände; sie startet keine Funkaktion.
/// </summary>
public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Zusammenführung aus Ampel, Nachweisstand und technischer Startfreigabe.
    /// Der Rückgabewert ist nur die Entscheidungshilfe; Rig, Audio, Kanalprüfung und Route
    /// bleiben die konkreten TX-Sperren.
    /// </summary>
    public static FunkbrueckeBetaStartcheck ErzeugeStartcheck(
        FunkbrueckeFeldtestBetaEingang eingang,
        string frequenzStatus,
        string rigStatus,
        string audioStatus,
        string routeStatus,
        string nachweisStatus,
        FunkbrueckeBetaTechnischeStartfreigabe? technischeStartfreigabe = null)
    {
        // The traffic light comes from the checklist of the same input, so checklist problems show
        // up as a single "Beta-Ampel" point and not as separate points.
        FunkbrueckeFeldtestBetaAmpel ampel = ErzeugeAmpel(ErzeugeCheckliste(eingang));
        // The full restart/resume check is computed here, but the start check only takes over its
        // status, summary and next action as one point.
        FunkbrueckeBetaWiederaufnahmePruefung wiederaufnahme = ErzeugeWiederaufnahmePruefung(eingang);
        // These seven points always appear, in this order, and that order decides which next
        // action wins among several blocks. The audio point combines the audio status with
        // eingang.KanalStatus, and its detail text joins both texts with a space.
        List<FunkbrueckeBetaStartcheckPruefpunkt> punkte = new()
        {
            new FunkbrueckeBetaStartcheckPruefpunkt("Frequenz und Profil", StatusAusText(frequenzStatus), frequenzStatus, "Frequenz, Band, Leistung und Profilgrenzen vor dem Start prüfen."),
            new FunkbrueckeBetaStartcheckPruefpunkt("FT-991A und PTT", StatusAusText(rigStatus), rigStatus, "Rig-Prüfung ausführen und PTT-Zustand kontrollieren."),
            new FunkbrueckeBetaStartcheckPruefpunkt("Audio, RX und Kanal", StrengsterStatus(new[] { StatusAusText(audioStatus), StatusAusText(eingang.KanalStatus) }), $"{audioStatus} {eingang.KanalStatus}", "Audioeingang, Live-RX, Kanalprüfung und FB1-Horchfenster aktivieren."),
            new FunkbrueckeBetaStartcheckPruefpunkt("Mesh-Route", StatusAusText(routeStatus), routeStatus, "Zielrufzeichen, Nachbarn und Route prüfen."),
            new FunkbrueckeBetaStartcheckPruefpunkt("Neustart und Wiederaufnahme", wiederaufnahme.Status, wiederaufnahme.Kurzfassung, wiederaufnahme.NaechsteAktion),
            new FunkbrueckeBetaStartcheckPruefpunkt("Beta-Ampel", ampel.Status, ampel.Kurzfassung, ampel.NaechsteAktion),
            new FunkbrueckeBetaStartcheckPruefpunkt("Nachweispaket", StatusAusText(nachweisStatus), nachweisStatus, "Nachweispaket vor dem Feldversuch vorbereiten.")
        };
        // The technical release is optional. Without it the check has seven points, with it eight,
        // and this changes the "x/y OK" totals.
        if (technischeStartfreigabe is not null)
        {
            // The detail text appends the last recorded block, so the operator sees which lock is
            // still holding even when the status alone is a warning.
            punkte.Add(new FunkbrueckeBetaStartcheckPruefpunkt(
                "Technische Startfreigabe",
                technischeStartfreigabe.Status,
                $"{technischeStartfreigabe.Kurzfassung} Letzte Sperre: {technischeStartfreigabe.LetzteSperre}",
                technischeStartfreigabe.NaechsteAktion));
        }

        // The overall status is whatever StrengsterStatus returns for the statuses of all points,
        // including the optional technical release.
        string gesamt = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        // Warnings and blocks are counted separately. Any point that IstWarnung and IstSperre both
        // reject is counted as OK in the summary below.
        int warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        int sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        // Blocks come before warnings, and list order applies within each group. Example: if
        // "Mesh-Route" is a block and "Beta-Ampel" a warning, the result is "Mesh-Route:
        // Zielrufzeichen, Nachbarn und Route prüfen.". The fixed default text is used only when no
        // point is a warning or a block.
        string naechsteAktion = punkte.Where(punkt => IstSperre(punkt.Status))
            .Concat(punkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => $"{punkt.Bereich}: {punkt.NaechsteAktion}")
            .FirstOrDefault() ?? "Mehrstations-Testmodus starten und Stationen A/B/C führen.";

        // Starting is allowed only when the overall status equals "OK", ignoring case. An overall
        // warning therefore already prevents a start here, unlike in the resume check.
        return new FunkbrueckeBetaStartcheck(
            gesamt,
            gesamt.Equals("OK", StringComparison.OrdinalIgnoreCase),
            $"Beta-Startcheck: {punkte.Count - warnungen - sperren}/{punkte.Count} OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Eigene Beta-Sicht auf Neustart, Wiederaufnahme, NACKs, Dateiarbeitsliste und
    /// FB1-Mehrfachsendungsschutz. Sie bewertet nur vorhandene Statusmeldungen und
    /// sendet weder NACKs noch Paketwiederholungen.
    /// </summary>
    public static FunkbrueckeBetaWiederaufnahmePruefung ErzeugeWiederaufnahmePruefung(FunkbrueckeFeldtestBetaEingang eingang)
    {
        // Each helper rates one aspect of restart and resume from the same input. Each resulting
        // status is shown next to the raw status text or the counters it came from.
        string ausgangskorbStatus = StatusFuerMeshNeustart(eingang);
        string dateiWiederanlaufStatus = StatusFuerDateiWiederanlauf(eingang);
        string resumeStatus = StatusFuerResumeBereitschaft(eingang);
        string antwortStatus = StatusFuerNackFortsetzung(eingang);
        // There are four fixed points. The resume detail is assembled from counters, e.g.
        // ResumeBereit 3, FehlendeSendepuffer 1, FehlendeLokaleChunks 0 gives "3 resumebereit, 1
        // ohne Sendepuffer, 0 mit fehlenden lokalen Chunks.".
        FunkbrueckeBetaWiederaufnahmePruefpunkt[] punkte =
        {
            new("Ausgangskorb-Neustart", ausgangskorbStatus, eingang.MeshNeustartStatus, "Keine doppelten Paket-IDs; fällige Wiederholungen sind bewusst kontrolliert.", "Ausgangskorb neu laden und fällige Einträge kontrolliert wiederholen oder abbrechen."),
            new("Datei-Wiederanlauf", dateiWiederanlaufStatus, eingang.DateiWiederanlaufStatus, "Datei-Arbeitsliste und Sendepuffer passen nach Neustart zusammen.", "Datei-Arbeitsliste aktualisieren und fehlende Sendepuffer oder lokale Chunks klären."),
            new("Resume-Bereitschaft", resumeStatus, $"{eingang.ResumeBereit} resumebereit, {eingang.FehlendeSendepuffer} ohne Sendepuffer, {eingang.FehlendeLokaleChunks} mit fehlenden lokalen Chunks.", "Resume startet nur, wenn Sendepuffer und Ausgangskorb denselben Datei-Stand zeigen.", "Resume-Fall mit Chunkauswahl prüfen und erst danach fortsetzen."),
            new("NACK-Fortsetzung", antwortStatus, $"{eingang.NackOffen} offene Datei-NACK(s), {eingang.OffeneMeshZustellungen} offene Mesh-Zustellung(en).", "Offene NACKs werden gezielt beantwortet; normale ACK-Wartefälle bleiben beobachtbar.", "Offene NACKs beantworten oder bewusst als Testfall stehen lassen.")
        };
        // Status, counts and next action follow the same rule as the start check, so the first
        // blocking point in this array order decides the suggested action.
        string gesamt = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        int warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        int sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        string naechsteAktion = punkte.Where(punkt => IstSperre(punkt.Status))
            .Concat(punkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => $"{punkt.Bereich}: {punkt.NaechsteAktion}")
            .FirstOrDefault() ?? "Neustart-/Resume-Fall im Mehrstations-Testmodus dokumentieren.";
        // Continuing is allowed whenever there is no block, even with warnings. The summary also
        // reports how many files are in restart, which none of the four points counts itself.
        return new FunkbrueckeBetaWiederaufnahmePruefung(gesamt, sperren == 0, $"Beta-Wiederaufnahme: {punkte.Length - warnungen - sperren}/{punkte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), {eingang.WiederanlaufDateien} Datei(en) im Wiederanlauf.", naechsteAktion, punkte);
    }

    /// <summary>
    /// Führt vor dem ersten Aussendungsfall alle bereits vorhandenen Beta-Nachweise in
    /// eine gemeinsame Startliste zusammen. Das Paket ersetzt keine Exportdatei und
    /// erlaubt keinen Start trotz offener Sperren.
    /// </summary>
    public static FunkbrueckeBetaStartpaket ErzeugeStartpaket(
        FunkbrueckeFeldtestBetaEingang eingang,
        FunkbrueckeBetaStartcheck startcheck,
        FunkbrueckeBetaNachweisPaket nachweisPaket,
        FunkbrueckeBetaWiederaufnahmePruefung wiederaufnahme,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        string stationsdaten,
        string frequenzUndProfil,
        string abbruchUndSicherheit,
        string zeitplan,
        string exportpfade)
    {
        // The timetable counts as complete only with at least eight phases. The eight-step list
        // from ErzeugeTestmodus meets this, and any shorter list turns the timetable entry into at
        // least a warning.
        string zeitplanStatus = testmodus.Count >= 8 ? "OK" : "Warnung";
        // The worst status across all test steps feeds the timetable entry, so a blocked step in
        // the plan blocks the timetable as well.
        string testmodusStatus = StrengsterStatus(testmodus.Select(schritt => schritt.Status).ToArray());
        // Eight entries are built. Roles use the multi-station helper, required free-text fields
        // go through StatusFuerPflichtangabe, frequency is read from its text, and the last three
        // evidence/resume/start entries copy the status and summary of the results passed in.
        FunkbrueckeBetaStartpaketEintrag[] eintraege =
        {
            new("Stationsrollen", StatusFuerMehrstationsRollen(eingang), stationsdaten, "Leitstation, Station A/B/C, Weiterleiter und Testleitung sind namentlich bekannt.", "Rufzeichen, Rollen und beteiligte Stationen vorlesen und im Bericht notieren."),
            new("Frequenz und Profil", StatusAusText(frequenzUndProfil), frequenzUndProfil, "Frequenz, Betriebsart, Profil und Leistung sind an allen Stationen identisch oder bewusst dokumentiert.", "Frequenz, Betriebsart, Profil und Leistung vor dem ersten TX abgleichen."),
            new("Abbruch und Sicherheit", StatusFuerPflichtangabe(abbruchUndSicherheit), abbruchUndSicherheit, "Abbruchwort, Not-Aus, Kanalprüfung, FB1-Horchfenster und PTT-Sicherheit sind bekannt.", "Abbruchwort festlegen, Not-Aus zeigen und Kanalprüfung aktivieren."),
            new("Zeitplan", StrengsterStatus(new[] { zeitplanStatus, testmodusStatus }), zeitplan, "Alle Phasen von Startfreigabe bis Abschluss sind in Reihenfolge sichtbar.", "Zeitplan mit allen Stationen durchgehen und Zeitfenster bestätigen."),
            new("Nachweise", nachweisPaket.Status, nachweisPaket.Kurzfassung, "Abnahme, Archiv, Bericht, Exportübersicht, Mehrstationsdaten und Protokollstand sind als Nachweisweg benannt.", nachweisPaket.NaechsteAktion),
            new("Neustart und Resume", wiederaufnahme.Status, wiederaufnahme.Kurzfassung, "Ausgangskorb, Datei-Wiederanlauf, Resume und NACK-Fortsetzung sind vor Start bewertet.", wiederaufnahme.NaechsteAktion),
            new("Startfreigabe", startcheck.Status, startcheck.Kurzfassung, "Startcheck erlaubt den Feldversuch nur ohne Sperren.", startcheck.NaechsteAktion),
            new("Exportpfade", StatusFuerPflichtangabe(exportpfade), exportpfade, "Speicherorte für Feldtest-Export, Bericht und Meldungsarchiv sind vor dem Versuch bekannt.", "Exportübersicht, Bericht und Archiv nach dem Versuch sichern.")
        };
        // The package status includes the start check's status through the "Startfreigabe" entry,
        // so a blocked start check also shows up as a blocked package.
        string gesamt = StrengsterStatus(eintraege.Select(eintrag => eintrag.Status).ToArray());
        int warnungen = eintraege.Count(eintrag => IstWarnung(eintrag.Status));
        int sperren = eintraege.Count(eintrag => IstSperre(eintrag.Status));
        // Next action uses the same block-first, then warning order over the eight entries, with a
        // fixed default text when all are OK.
        string naechsteAktion = eintraege.Where(eintrag => IstSperre(eintrag.Status))
            .Concat(eintraege.Where(eintrag => IstWarnung(eintrag.Status)))
            .Select(eintrag => $"{eintrag.Bereich}: {eintrag.NaechsteAktion}")
            .FirstOrDefault() ?? "Startpaket vorlesen, Zeitfenster starten und ersten Zwei-Stationen-Fall durchführen.";
        // Starting requires both no block in the package and DarfStarten from the start check.
        // Example: a package with only warnings but a start check whose overall status is
        // "Warnung" still yields false, because DarfStarten needs an exact "OK".
        return new FunkbrueckeBetaStartpaket(gesamt, sperren == 0 && startcheck.DarfStarten, $"Beta-Startpaket: {eintraege.Length - warnungen - sperren}/{eintraege.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), {testmodus.Count} Testphase(n).", naechsteAktion, eintraege);
    }

    /// <summary>
    /// Builds the fixed eight-phase plan, numbered 1 to 8, from first release to final evidence.
    /// Steps 2 and 3 turn OK once eingang.MehrstationsOk reaches 1 or 2, and otherwise fall back to
    /// the role status. Step 4 always uses the role status. Example: with MehrstationsOk = 2, steps
    /// 2 and 3 are OK, and step 5 combines "Warnung" with the resume status.
    /// </summary>
    public static IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> ErzeugeTestmodus(
        FunkbrueckeFeldtestBetaEingang eingang,
        FunkbrueckeBetaStartcheck startcheck,
        FunkbrueckeBetaNachweisPaket nachweisPaket)
    {
        // The role status is shared by steps 2 to 4 and is what those steps show until the counter
        // reaches their threshold.
        string rollenStatus = StatusFuerMehrstationsRollen(eingang);
        string neustartStatus = StatusFuerMeshNeustart(eingang);
        // The resume check is built again from the same input because steps 5 to 7 need its status
        // and its DarfFortsetzen flag.
        var wiederaufnahme = ErzeugeWiederaufnahmePruefung(eingang);
        // Each step carries role, instruction, success criterion, status, next action, procedure,
        // TX precondition, evidence and abort rule. Step 1 only names the first call to station B
        // when the start check allows a start, and otherwise repeats the start check's next
        // action.
        return new[]
        {
            new FunkbrueckeMehrstationsTestmodusSchritt(1, "Startfreigabe", "Leitstation", "Startcheck vorlesen, Frequenz bestätigen, Not-Aus und Abbruchwort festlegen.", "Alle Stationen bestätigen denselben Startstand.", startcheck.Status, startcheck.DarfStarten ? "Station A ruft Station B mit kurzem FB1-Paket." : startcheck.NaechsteAktion, "Noch keine Aussendung; alle Stationen hören auf derselben Frequenz mit.", "CAT/PTT, Audio/RX, Kanalprüfung, FB1-Horchfenster und TX-Sperren müssen grün sein.", "Startzeit, Rufzeichen, Frequenz, Profil und Vorstartstatus im Startprotokoll sichern.", "Bei offener Sperre nicht senden; Technikpunkt klären und Startfreigabe erneut bestätigen."),
            new FunkbrueckeMehrstationsTestmodusSchritt(2, "Zwei Stationen", "Station A/B", "ACK-pflichtige Kurzmeldung senden und ACK in beiden Archiven prüfen.", "Nutzrahmen und ACK mit passender Paket-ID sind gespeichert.", eingang.MehrstationsOk >= 1 ? "OK" : rollenStatus, "Fall Zwei-Stationen-FB1 abschließen und Ergebnis übernehmen.", "Station A sendet an Station B; Station B antwortet mit FB1-ACK oder NACK.", "Vor TX Kanalprüfung und FB1-Horchfenster abwarten; bei erkanntem FB1-Rahmen abbrechen.", "Paket-ID, ACK/NACK, Gegenstation, Codec FB1 und Archivnachweis beider Stationen erfassen.", "Bei fehlendem ACK nicht blind wiederholen; Timeout, Kanalbelegung, Audio und Paket-ID dokumentieren."),
            new FunkbrueckeMehrstationsTestmodusSchritt(3, "Direktes Mesh", "Station A/B", "Direkte Mesh-Nachricht senden, Ausgangskorb und Mesh-ACK beobachten.", "Ausgangskorb zeigt zugestellt oder eine klare Fehlerantwort.", eingang.MehrstationsOk >= 2 ? "OK" : rollenStatus, "Direkten Mesh-Fall dokumentieren.", "Station A sendet eine Mesh-Nachricht direkt an Station B.", "Route muss direkt sein; vor TX Kanalprüfung und FB1-Horchfenster erneut prüfen.", "Mesh-Paket-ID, Route A -> B, Mesh-ACK, Ausgangskorbstatus und Archivnachweis sichern.", "Bei Fehlerantwort oder offenem Ausgangskorb Route, Nachbarlage und Wiederholzähler notieren."),
            new FunkbrueckeMehrstationsTestmodusSchritt(4, "Drei Stationen", "Station A/B/C", "Station B als Weiterleiter nutzen, Ziel C empfängt, Mesh-ACK läuft zurück.", "Route A -> B -> C und Rückbestätigung sind nachvollziehbar.", rollenStatus, "Drei-Stationen-Weiterleitung durchführen und Bericht ergänzen.", "Station A sendet an Ziel C über Station B als Hop.", "Nachbarlage und Route A -> B -> C müssen vor TX sichtbar sein; Kanal vor jedem Hop frei prüfen.", "Paket-ID, Hop B, Ziel C, Mesh-ACK-Rückweg und Archiv aller Stationen erfassen.", "Bei falschem Hop oder fehlendem Mesh-ACK Route einfrieren, keine parallele Doppelsendung starten."),
            new FunkbrueckeMehrstationsTestmodusSchritt(5, "Unterbrechung", "Station A/C", "Kleine Datei mit fehlendem Chunk, NACK und Resume testen.", "Nur fehlende Chunks werden erneut übertragen.", StrengsterStatus(new[] { eingang.MehrstationsOk >= 3 ? "OK" : "Warnung", wiederaufnahme.Status }), "Datei/NACK/Resume-Fall durchführen.", "Station A sendet eine kleine Datei an Station C; eine RX-Lücke wird bewusst dokumentiert.", "Nur kleine Datei verwenden; Sendepuffer, Datei-Arbeitsliste und Route vor TX prüfen.", "Datei-ID, Chunkbereich, NACK, Resume, Route/Hop und Sendepuffer-Nachweis erfassen.", "Bei fehlendem Sendepuffer oder unklarem Chunkbereich Resume stoppen und Arbeitsliste sichern."),
            new FunkbrueckeMehrstationsTestmodusSchritt(6, "Wiederaufnahme", "Station A/C", "Nach einer Unterbrechung Datei-Arbeitsliste, Sendepuffer, NACK und Resume-Bereitschaft vergleichen.", "Fortsetzung ist nur ohne fehlende Sendepuffer oder fehlende lokale Chunks erlaubt.", wiederaufnahme.Status, wiederaufnahme.DarfFortsetzen ? "Resume kontrolliert fortsetzen und Ergebnis übernehmen." : wiederaufnahme.NaechsteAktion, "Station A/C prüfen denselben Datei- und Ausgangskorbstand vor der Fortsetzung.", "Keine Fortsetzung bei fehlenden lokalen Chunks, fehlendem Sendepuffer oder offener NACK-Sperre.", "Resume-Bereitschaft, beantwortete NACKs, wiederholte Chunks und Ergebnisstatus belegen.", "Bei widersprüchlichem Stand abbrechen, beide Arbeitslisten exportieren und keine neue Datei starten."),
            new FunkbrueckeMehrstationsTestmodusSchritt(7, "Neustart", "alle Stationen", "Programmneustart oder Ausgangskorb-Reload prüfen und offene Pakete bewerten.", "Neustartstatus enthält keine doppelten Paket-IDs.", StrengsterStatus(new[] { neustartStatus, wiederaufnahme.Status }), "Offene oder fällige Zustellungen klären.", "Alle Stationen vergleichen nach Neustart Ausgangskorb, Arbeitsliste und letzte Paket-IDs.", "Vor weiterer Aussendung doppelte Paket-IDs, fällige Wiederholungen und offene Zustellungen klären.", "Neustartstatus, Paket-ID-Merker, offene Zustellungen und Wiederholentscheidung sichern.", "Bei doppelter Paket-ID oder unklarer Zustellung nicht senden; Merker und Archiv exportieren."),
            new FunkbrueckeMehrstationsTestmodusSchritt(8, "Abschluss", "Testleitung", "Nachweispaket, Bericht und Changelog-Stand sichern.", "Alle Pflichtnachweise sind vollständig oder bewusst offen markiert.", nachweisPaket.Status, nachweisPaket.NaechsteAktion, "Keine weitere Aussendung; Testleitung sammelt Nachweise aller Stationen.", "Vor Abschluss prüfen, ob offene ACK/NACK-, Mesh- oder Datei-Fälle bewusst geschlossen sind.", "Exportübersicht, Startmappe, Bericht, Archiv und Mehrstationsdaten als Paket sichern.", "Bei offenem Pflichtnachweis den nächsten Versuch nicht freigeben, sondern Nacharbeit markieren.")
        };
    }

    /// <summary>
    /// Übernimmt die bestätigte Startzeit der Feldversuchs-Startfreigabe in den ersten
    /// Mehrstationsschritt. Offene Sperren der Startfreigabe halten den Schritt nicht grün.
    /// </summary>
    public static IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> VerknuepfeTestmodusMitStartfreigabe(
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        FunkbrueckeBetaFeldversuchsStartfreigabe startfreigabe)
    {
        // An empty plan is returned unchanged as an empty array. Without this guard, the index
        // access below would throw.
        if (testmodus.Count == 0)
        {
            return Array.Empty<FunkbrueckeMehrstationsTestmodusSchritt>();
        }

        // Only the first step is changed. All later steps keep their content and position.
        FunkbrueckeMehrstationsTestmodusSchritt vorstart = testmodus[0];
        // The step's own status and the release status are combined, so an open block in the
        // release cannot leave the first step green.
        string status = StrengsterStatus(new[] { vorstart.Status, startfreigabe.Status });
        // The text of the technical pre-start run goes through BereinigeText, with a fallback
        // sentence as the second argument.
        string technikVorstart = BereinigeText(startfreigabe.TechnikVorstartProbelauf,
            "Technik-Vorstart-Probelauf nicht separat belegt.");
        // A granted release appends the confirmed start time and the pre-start text. Otherwise the
        // instruction asks for the start protocol to be ticked off and the pre-start run to be
        // checked first.
        string anweisung = startfreigabe.StartFreigegeben
            ? $"{vorstart.Anweisung} Bestätigte Startzeit: {startfreigabe.Startzeit}. Vorstart: {technikVorstart}"
            : $"{vorstart.Anweisung} Vor dem ersten Funkfall Startprotokoll bewusst abhaken und Technik-Vorstart-Probelauf prüfen.";
        // The release summary and the pre-start text are appended to the success criterion whether
        // or not the release was granted.
        string erfolgskriterium = $"{vorstart.Erfolgskriterium} Feldversuchs-Startfreigabe: {startfreigabe.Kurzfassung} Vorstart: {technikVorstart}";
        // When the release is granted, the start time and the original next action are kept.
        // Otherwise the release's own next action replaces the step's original one.
        string naechsteAktion = startfreigabe.StartFreigegeben
            ? $"Startfreigabe bestätigt ({startfreigabe.Startzeit}); Vorstart grün; {vorstart.NaechsteAktion}"
            : $"Feldversuchs-Startfreigabe: {startfreigabe.NaechsteAktion}";
        // The `with` expression makes a modified copy of the first step, so the list passed in
        // stays unchanged.
        var verknuepfteSchritte = new List<FunkbrueckeMehrstationsTestmodusSchritt>
        {
            vorstart with { Anweisung = anweisung, Erfolgskriterium = erfolgskriterium, Status = status, NaechsteAktion = naechsteAktion }
        };
        // The remaining steps are added in their original order as the same instances.
        foreach (FunkbrueckeMehrstationsTestmodusSchritt schritt in testmodus.Skip(1))
        {
            verknuepfteSchritte.Add(schritt);
        }

        // The result always has the same length as the input, and only the element at index 0
        // differs.
        return verknuepfteSchritte;
    }
}
