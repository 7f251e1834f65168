/*
 * Builds three staged go/no-go reports for a beta field test. ErzeugeFeldteamCheckliste rates
 * team, radio data, site, antenna and test release. ErzeugeReleasecheck takes that checklist
 * together with the start package, evidence package and start check. ErzeugeFeldversuchDurchlauf
 * takes the checklist and the release check again. Each method fills a fixed array of points that
 * each carry a status, folds those statuses through StrengsterStatus, counts warnings and blocks
 * with IstWarnung and IstSperre, and takes its next action from the first blocked point, or else
 * the first warned one. A caller must therefore build the checklist before the release check, and
 * both before the run-through, because the later readiness flags read the earlier results.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Rates nine field-team points from free-text entries, the start package and the test-mode
    /// steps. The returned readiness needs no blocking point and an explicit OK test release;
    /// warnings on other points do not stop it.
    /// </summary>
    public static FunkbrueckeBetaFeldteamCheckliste ErzeugeFeldteamCheckliste(
        FunkbrueckeFeldtestBetaEingang eingang,
        FunkbrueckeBetaStartpaket startpaket,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        string teilnehmer,
        string funkdaten,
        string standort,
        string antenne,
        string testfreigabe,
        string offeneAufgaben,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung = null)
    {
        // Folds the status of every test-mode step into one value, which becomes the status of the
        // test phases point.
        var testmodusStatus = StrengsterStatus(testmodus.Select(schritt => schritt.Status).ToArray());
        var testfreigabeStatus = StatusFuerTestfreigabe(testfreigabe);
        // Without a radio data check, the status comes from the count of confirmed multi-station
        // proofs: 2 or more gives "OK", 1 gives "Warnung", and 0 or a negative count gives
        // "offen". A supplied check replaces this status and also replaces the summary text and
        // action below.
        var funkdatenStatus = funkdatenPruefung?.Status ?? (eingang.MehrstationsOk >= 2
            ? "OK"
            : eingang.MehrstationsOk > 0 ? "Warnung" : "offen");
        // For example, MehrstationsOk 1 out of MehrstationsGesamt 3 yields
        // "Mehrstations-Nachweise: 1/3 OK.".
        var funkdatenText = funkdatenPruefung?.Kurzfassung ?? $"Mehrstations-Nachweise: {eingang.MehrstationsOk}/{eingang.MehrstationsGesamt} OK.";
        var funkdatenAktion = funkdatenPruefung?.NaechsteAktion
            ?? "Mindestens einen Zwei-Stationen-FB1-Fall und eine echte Mesh-Weiterleitung mit Archiv, Bericht und Zeitstempel erfassen.";
        // The open-tasks rating also receives the start package and the test mode, so its status
        // can depend on more than the free text.
        var offeneAufgabenStatus = StatusFuerOffeneAufgaben(offeneAufgaben, startpaket, testmodus);

        // Array order matters: it decides which blocked or warned point supplies the next action,
        // and the summary counts all nine entries.
        var punkte = new[]
        {
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Teilnehmer", "Testleitung", teilnehmer,
                "Alle beteiligten Rufzeichen bestätigen Softwarestand, Rolle und Erreichbarkeit vor dem ersten TX.",
                StatusFuerTeilnehmer(teilnehmer),
                "Teilnehmerliste mit Station A/B/C, Weiterleiter und Testleitung im Bericht bestätigen."),
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Funkdaten", "alle Stationen", funkdaten,
                "Frequenz, Betriebsart, Profil, Leistung und Abbruchwort sind gleich oder bewusst dokumentiert.",
                StatusFuerPflichtangabe(funkdaten),
                "Funkdaten vorlesen, Gegenprobe machen und Abweichungen als Feldnotiz festhalten."),
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Standort", "alle Stationen", standort,
                "Standort, Locator oder Feldserie sind so notiert, dass spätere Auswertung und Gegenprobe möglich sind.",
                StatusFuerPflichtangabe(standort),
                "Standort, Locator oder Feldserie je Station eintragen."),
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Antenne", "alle Stationen", antenne,
                "Antenne, Aufbauhöhe, Polarisation oder Besonderheit sind für den Feldbericht bekannt.",
                StatusFuerPflichtangabe(antenne),
                "Antennenaufbau je Station ergänzen und auffällige Unterschiede notieren."),
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Testfreigabe", "Testleitung", testfreigabe,
                "Die Testleitung bestätigt ausdrücklich, ob der echte Funkversuch starten darf.",
                testfreigabeStatus,
                "Testfreigabe mit Rufzeichen und Zeitpunkt bestätigen oder den Versuch gesperrt lassen."),
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Startunterlage", "Leitstation", startpaket.Kurzfassung,
                "Beta-Startpaket enthält Rollen, Frequenz, Sicherheit, Zeitplan, Nachweise und Exportpfade.",
                startpaket.Status,
                startpaket.NaechsteAktion),
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Testphasen", "Station A/B/C", $"{testmodus.Count} Testphase(n): {string.Join(" · ", testmodus.Select(schritt => schritt.Phase))}",
                "Zwei-Stationen-FB1, direktes Mesh, Drei-Stationen-Weiterleitung, Datei/NACK/Resume und Neustart sind als Ablauf sichtbar.",
                testmodusStatus,
                "Testmodus Schritt für Schritt durchführen und pro Phase Erfolgskriterium abhaken."),
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Echte Funkdaten", "Station A/B/C", funkdatenText,
                "Simulationen zählen nur als Vorbereitung; für v0.9.0 werden echte FB1-/Mesh-Rahmen, ACKs, Routen und Datei-/Resume-Befunde benötigt.",
                funkdatenStatus,
                funkdatenAktion),
            new FunkbrueckeBetaFeldteamCheckpunkt(
                "Offene Aufgaben", "Testleitung", offeneAufgaben,
                "Alle Warnungen, Sperren und bewusst offenen Punkte sind vor dem Start benannt.",
                offeneAufgabenStatus,
                "Offene Aufgaben vor dem Feldversuch verteilen und nach dem Versuch im Bericht abschließen.")
        };

        var gesamtStatus = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        // The OK figure in the summary is the remainder after warnings and blocks, so a status
        // that neither helper matches is counted as OK there.
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        // Blocks come before warnings, each group in array order, so the first blocked point wins.
        // For example, a warned "Teilnehmer" and a blocked "Standort" yield "Standort: Standort,
        // Locator oder Feldserie je Station eintragen.". The fallback text is used only when no
        // point is warned or blocked.
        var naechsteAktion = punkte.Where(punkt => IstSperre(punkt.Status)).Concat(punkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => $"{punkt.Bereich}: {punkt.OffeneAufgabe}")
            .FirstOrDefault() ?? "Feldteam bestätigen lassen, echte Funkdaten sammeln und Beta-Feldversuch dokumentieren.";
        // Readiness ignores warnings but requires the test release status to be "OK", compared
        // case-insensitively. A release entry rated as a warning therefore still keeps the team
        // from being ready.
        var startklar = sperren == 0 && testfreigabeStatus.Equals("OK", StringComparison.OrdinalIgnoreCase);

        // For example, nine points with two warnings and one block read "6/9 OK, 2 Warnung(en), 1
        // Sperre(n)", followed by the raw multi-station proof counts.
        return new FunkbrueckeBetaFeldteamCheckliste(
            gesamtStatus,
            startklar,
            $"Feldteam-Checkliste: {punkte.Length - warnungen - sperren}/{punkte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), echte Funknachweise {eingang.MehrstationsOk}/{eingang.MehrstationsGesamt}.",
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Builds an eight-point beta release check from the earlier results. Its readiness needs no
    /// blocking point, and the start package, team and start check flags must all be true.
    /// </summary>
    public static FunkbrueckeBetaReleasecheck ErzeugeReleasecheck(
        FunkbrueckeFeldtestBetaEingang eingang,
        FunkbrueckeBetaStartpaket startpaket,
        FunkbrueckeBetaFeldteamCheckliste feldteam,
        FunkbrueckeBetaNachweisPaket nachweisPaket,
        FunkbrueckeBetaStartcheck startcheck,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        string berichtStatus,
        string exportpfade,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung = null)
    {
        // A team checklist or start check that is not ready is rated "Sperre" here, whatever its
        // own status. For example, a checklist with only warnings but no OK test release blocks
        // the release check.
        var feldteamStatus = feldteam.FeldteamStartklar ? feldteam.Status : "Sperre";
        var startcheckStatus = startcheck.DarfStarten ? startcheck.Status : "Sperre";
        // Merges the input-based evidence rating with the status of the radio data check. When no
        // check is passed, "OK" is fed in its place.
        var funkdatenStatus = StrengsterStatus(new[]
        {
            StatusFuerEchteFunkdatenVorBeta(eingang),
            funkdatenPruefung?.Status ?? "OK"
        });
        // The current-state text always carries the proof count and the simulation count. A
        // supplied check's summary is placed in front of them.
        var funkdatenIst = funkdatenPruefung is null
            ? $"Mehrstations-Nachweise: {eingang.MehrstationsOk}/{eingang.MehrstationsGesamt} OK; "
              + $"Simulationen: {eingang.SimulationenBereit}."
            : $"{funkdatenPruefung.Kurzfassung} "
              + $"Mehrstations-Nachweise: {eingang.MehrstationsOk}/{eingang.MehrstationsGesamt} OK; "
              + $"Simulationen: {eingang.SimulationenBereit}.";
        // Only a status of exactly "OK" switches to the archiving action. Otherwise the check's
        // own action is used, and without a check the generic capture instruction.
        var funkdatenAktion = funkdatenStatus == "OK"
            ? "Echte Nachweise mit Zeitstempel archivieren."
            : funkdatenPruefung?.NaechsteAktion ?? "Echte FB1-/Mesh-Rahmen, ACKs, Routen und Datei-/Resume-Befunde erfassen.";
        var testmodusStatus = StrengsterStatus(testmodus.Select(schritt => schritt.Status).ToArray());
        // A helper builds the follow-up point from the possibly null check, and that point takes
        // fourth place in the list.
        var nacharbeitPruefpunkt = ErzeugeReleasecheckNacharbeitPruefpunkt(funkdatenPruefung);

        // The start package and team points use a fixed confirmation action when their ready flag
        // is set. Otherwise they pass on the upstream next action. The last point merges the start
        // check and test-mode statuses, and it only suggests starting the guided test mode when
        // the start check allows it and the test-mode status is not a block.
        var pruefpunkte = new[]
        {
            new FunkbrueckeBetaReleasecheckPruefpunkt(
                "Startpaket", startpaket.Status,
                startpaket.Kurzfassung,
                "Rollen, Frequenz, Abbruchwort, Zeitplan und Nachweiswege sind vor dem ersten echten TX vorgelesen.",
                startpaket.FeldversuchStartklar ? "Startpaket mit allen Stationen bestätigen." : startpaket.NaechsteAktion),
            new FunkbrueckeBetaReleasecheckPruefpunkt(
                "Feldteamfreigabe", feldteamStatus,
                feldteam.Kurzfassung,
                "Teilnehmer, Standort, Antenne und ausdrückliche Testfreigabe sind dokumentiert.",
                feldteam.FeldteamStartklar ? "Feldteamfreigabe im Bericht ablegen." : feldteam.NaechsteAktion),
            new FunkbrueckeBetaReleasecheckPruefpunkt(
                "Echte Funknachweise", funkdatenStatus,
                funkdatenIst,
                "Vor `v0.9.0` müssen mindestens Zwei-Stationen-FB1 und eine echte Mesh-Weiterleitung mit Paket-ID, ACK, Route, Gegenstation, Codec und Archivnachweis belegt sein.",
                funkdatenAktion),
            nacharbeitPruefpunkt,
            new FunkbrueckeBetaReleasecheckPruefpunkt(
                "Nachweispaket", nachweisPaket.Status,
                nachweisPaket.Kurzfassung,
                "Abnahme, Archiv, Feldtest-Export, Bericht, Mehrstationsdaten, Neustart und Protokollstand sind auffindbar.",
                nachweisPaket.NaechsteAktion),
            new FunkbrueckeBetaReleasecheckPruefpunkt(
                "Bericht", StatusAusText(berichtStatus),
                berichtStatus,
                "Feldnotizen, Feldteam, Anlagen, Berichtprüfung und Beta-Auswertung sind im Bericht sichtbar.",
                "Bericht prüfen, speichern und mit den beteiligten Stationen abgleichen."),
            new FunkbrueckeBetaReleasecheckPruefpunkt(
                "Exportpfade", StatusFuerPflichtangabe(exportpfade),
                exportpfade,
                "EXE-unabhängige Nachweise liegen unter bekannten Pfaden und können nach dem Versuch gesichert werden.",
                "Feldtest-Export, Bericht, Archiv und Zeitachse exportieren oder Pfade nachtragen."),
            new FunkbrueckeBetaReleasecheckPruefpunkt(
                "Startcheck und Testmodus", StrengsterStatus(new[] { startcheckStatus, testmodusStatus }),
                $"{startcheck.Kurzfassung} Testmodus: {testmodus.Count} Phase(n), Status {testmodusStatus}.",
                "Startcheck darf keine Sperre enthalten und der Ablauf muss bis Abschluss geführt werden.",
                startcheck.DarfStarten && !IstSperre(testmodusStatus)
                    ? "Geführten Testmodus starten."
                    : startcheck.NaechsteAktion)
        };

        var gesamtStatus = StrengsterStatus(pruefpunkte.Select(punkt => punkt.Status).ToArray());
        var warnungen = pruefpunkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = pruefpunkte.Count(punkt => IstSperre(punkt.Status));
        // Uses the same block-then-warning selection as the checklist, but each text uses the
        // point's NaechsteAktion. For example, a blocked "Feldteamfreigabe" yields
        // "Feldteamfreigabe: " followed by the checklist's own next action.
        var naechsteAktion = pruefpunkte.Where(punkt => IstSperre(punkt.Status)).Concat(pruefpunkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => $"{punkt.Bereich}: {punkt.NaechsteAktion}")
            .FirstOrDefault() ?? "Beta-Feldversuch starten, dabei echten Funkweg und Nachweise laufend sichern.";
        // The start package flag is checked separately because its status enters the list
        // unchanged. The team and start check differ, since a non-ready state there already forces
        // a block above.
        var startklar = sperren == 0 && startpaket.FeldversuchStartklar && feldteam.FeldteamStartklar && startcheck.DarfStarten;

        return new FunkbrueckeBetaReleasecheck(
            gesamtStatus,
            startklar,
            $"Beta-Releasecheck: {pruefpunkte.Length - warnungen - sperren}/{pruefpunkte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), echte Funknachweise {eingang.MehrstationsOk}/{eingang.MehrstationsGesamt}.",
            naechsteAktion,
            pruefpunkte);
    }

    /// <summary>
    /// Builds the eight-point run-through summary. Unlike the other two methods, it needs a radio
    /// data check, whose status, summary, follow-ups and next action are read directly.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchDurchlauf ErzeugeFeldversuchDurchlauf(
        FunkbrueckeBetaStartpaket startpaket,
        FunkbrueckeBetaFeldteamCheckliste feldteam,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung,
        FunkbrueckeBetaReleasecheck releasecheck,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        string berichtStatus,
        string exportpfade)
    {
        var testmodusStatus = StrengsterStatus(testmodus.Select(schritt => schritt.Status).ToArray());
        // The follow-up status, summary and action all come from the check's Nacharbeiten
        // collection through helpers.
        var nacharbeitStatus = StatusFuerNacharbeiten(funkdatenPruefung.Nacharbeiten);
        var berichtEintragStatus = StatusAusText(berichtStatus);
        var exportStatus = StatusFuerPflichtangabe(exportpfade);
        // The test-mode point lists each step as a two-digit number, phase and status; for
        // example, step 3 with phase "Mesh" and status "OK" becomes "03 Mesh:OK". Its action comes
        // from the first step whose status is not OK (ignoring case), with a fallback when every
        // step is OK or the list is empty. The report and export points suggest their follow-up
        // only when their status equals "OK" exactly.
        var punkte = new[]
        {
            new FunkbrueckeBetaFeldversuchDurchlaufPunkt(
                "Startpaket",
                startpaket.Status,
                startpaket.Kurzfassung,
                "Rollen, Frequenz, Abbruchwort, Zeitplan und Nachweiswege sind vor dem ersten TX bekannt.",
                startpaket.FeldversuchStartklar ? "Startpaket mit Feldteam vorlesen." : startpaket.NaechsteAktion),
            new FunkbrueckeBetaFeldversuchDurchlaufPunkt(
                "Feldteam",
                feldteam.Status,
                feldteam.Kurzfassung,
                "Teilnehmer, Standort, Antenne und Testfreigabe sind als Feldteamlage bestätigt.",
                feldteam.FeldteamStartklar ? "Feldteamdaten im Bericht sichern." : feldteam.NaechsteAktion),
            new FunkbrueckeBetaFeldversuchDurchlaufPunkt(
                "Testmodus",
                testmodusStatus,
                $"{testmodus.Count} Phase(n): {string.Join(" · ", testmodus.Select(schritt => $"{schritt.Nummer:00} {schritt.Phase}:{schritt.Status}"))}",
                "Der geführte Mehrstations-Testmodus deckt Start, Zwei-Stationen-FB1, Mesh, Datei/Resume, Neustart und Abschluss ab.",
                testmodus.FirstOrDefault(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion
                    ?? "Testmodus vollständig durchführen und abhaken."),
            new FunkbrueckeBetaFeldversuchDurchlaufPunkt(
                "Echte Funkdaten",
                funkdatenPruefung.Status,
                funkdatenPruefung.Kurzfassung,
                "Mindestens ein echter FB1-ACK und eine echte Mesh-Weiterleitung sind für den Beta-Durchlauf nötig.",
                funkdatenPruefung.NaechsteAktion),
            new FunkbrueckeBetaFeldversuchDurchlaufPunkt(
                "Funkspur-Nacharbeit",
                nacharbeitStatus,
                "Funkspur-Nacharbeit: " + FormatiereNacharbeitKurzfassung(funkdatenPruefung.Nacharbeiten) + ".",
                "Offene Pflichtfelder sind erledigt, bewusst akzeptiert oder blockierend offen sichtbar.",
                nacharbeitStatus == "OK"
                    ? "Nacharbeitsliste archivieren."
                    : NaechsteAktionFuerNacharbeiten(funkdatenPruefung.Nacharbeiten)),
            new FunkbrueckeBetaFeldversuchDurchlaufPunkt(
                "Bericht",
                berichtEintragStatus,
                berichtStatus,
                "Feldnotizen, Feldteamdaten, Mehrstations-Ergebnisse und Nacharbeiten sind im Bericht sichtbar.",
                berichtEintragStatus == "OK" ? "Bericht mit Gegenstation abgleichen." : "Bericht speichern, prüfen und offene Felder ergänzen."),
            new FunkbrueckeBetaFeldversuchDurchlaufPunkt(
                "Exportpaket",
                exportStatus,
                exportpfade,
                "Feldtest-Export, Bericht und Archiv liegen unter bekannten Pfaden.",
                exportStatus == "OK" ? "Exportpaket kopieren oder mit Feldteam teilen." : "Exportpfade nachtragen und Export erneut erzeugen."),
            new FunkbrueckeBetaFeldversuchDurchlaufPunkt(
                "Releasecheck",
                releasecheck.Status,
                releasecheck.Kurzfassung,
                "Der Beta-Releasecheck fasst die Freigabeentscheidung vor v0.9.0 zusammen.",
                releasecheck.BetaStartBereit ? "Beta-Durchlauf mit laufender Nachweissicherung starten." : releasecheck.NaechsteAktion)
        };

        var status = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        // Labels each candidate with its Phase name and keeps blocks ahead of warnings.
        var naechste = punkte.Where(punkt => IstSperre(punkt.Status)).Concat(punkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => $"{punkt.Phase}: {punkt.NaechsteAktion}")
            .FirstOrDefault() ?? "Beta-Feldversuch durchführen und alle Nachweise direkt sichern.";

        // Readiness requires no blocking point and true flags for the start package, team and
        // release check, while warnings do not prevent it. Unlike the other two summaries, this
        // one omits the proof counts.
        return new FunkbrueckeBetaFeldversuchDurchlauf(
            status,
            sperren == 0
                && startpaket.FeldversuchStartklar
                && feldteam.FeldteamStartklar
                && releasecheck.BetaStartBereit,
            $"Beta-Feldversuch-Durchlauf: {punkte.Length - warnungen - sperren}/{punkte.Length} OK, "
            + $"{warnungen} Warnung(en), {sperren} Sperre(n).",
            naechste,
            punkte);
    }
}
