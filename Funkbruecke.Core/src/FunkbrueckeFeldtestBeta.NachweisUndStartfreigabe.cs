/*
 * Builds the Beta field-test status reports from checkpoints, input figures and status texts. Each
 * builder assigns a status to every point, combines them through StrengsterStatus, counts warnings
 * and blocks, and writes a summary line. The next action comes from the first blocking point, or
 * else the first warning. The simulation cases and the short start steps are fixed lists.
 * ErzeugeTechnikVorstartProbelauf takes the result of ErzeugeTechnischeStartfreigabe as its input,
 * so the start release has to be built first.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Sammelt die letzten vorbereiteten Uebergaben fuer den ersten Beta-Feldtest.
/// </summary>
public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Builds the overall traffic light for the given checkpoints and passes the same list on
    /// unchanged. An empty list gives "OK", the summary "0/0 OK" and the default planning action.
    /// </summary>
    public static FunkbrueckeFeldtestBetaAmpel ErzeugeAmpel(
        IReadOnlyList<FunkbrueckeFeldtestBetaCheckpunkt> checkpunkte)
    {
        // Blocks and warnings are counted with the same helpers that pick the next action below,
        // so the counts and the chosen action always agree.
        var sperren = checkpunkte.Count(punkt => IstSperre(punkt.Status));
        var warnungen = checkpunkte.Count(punkt => IstWarnung(punkt.Status));
        // OK is whatever remains after blocks and warnings are removed. For example, 5 checkpoints
        // with 1 block and 2 warnings give 2 OK, and the overall status is "Sperre".
        var ok = checkpunkte.Count - sperren - warnungen;
        // A single block outranks any number of warnings. "OK" results only when both counts are
        // zero.
        var gesamtstatus = sperren > 0 ? "Sperre" : warnungen > 0 ? "Warnung" : "OK";
        // Blocks are placed ahead of warnings, and each group keeps its input order. The first of
        // these becomes "Bereich: action". If there is neither a block nor a warning, the default
        // text about planning a test with two to three stations is used.
        var naechsteAktion =
            checkpunkte.Where(punkt => IstSperre(punkt.Status))
                .Concat(checkpunkte.Where(punkt => IstWarnung(punkt.Status)))
                .Select(punkt => $"{punkt.Bereich}: {punkt.NaechsteAktion}")
                .FirstOrDefault()
            ?? "Beta-Feldtest mit zwei bis drei Stationen planen und Bericht anlegen.";

        return new FunkbrueckeFeldtestBetaAmpel(
            gesamtstatus,
            $"Mehrstations-Beta: {ok}/{checkpunkte.Count} OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            naechsteAktion,
            checkpunkte);
    }

    /// <summary>
    /// Returns a fresh list of ten fixed fault scenarios on every call, each marked "bereit". There
    /// are five single-station cases and five multi-station cases (prefix SIM-MF).
    /// </summary>
    public static IReadOnlyList<FunkbrueckeFeldtestSimulationFall> ErzeugeSimulationen()
    {
        return
        [
            new(
                "SIM-ROUTE",
                "fehlende Route",
                "Zielrufzeichen ohne frische Nachbarroute auswählen.",
                "TX bleibt wartend; Diagnose nennt fehlende Route und nächsten Prüfpunkt.",
                "Mesh-Route, Ausgangskorb und Feldtest-Diagnose.",
                "Nachbarn lernen oder Ziel korrigieren.",
                "bereit"),
            new(
                "SIM-TTL",
                "TTL-Ablauf",
                "Ein offenes Mesh-Paket über die gültige Zeit hinaus altern lassen.",
                "Ausgangskorb markiert das Paket als fehlgeschlagen und stoppt Wiederholungen.",
                "Ausgangskorb-Eintrag mit TTL-Meldung.",
                "TTL, Hop-Limit und Retry für den Feldtest begründen.",
                "bereit"),
            new(
                "SIM-DUP",
                "doppeltes Paket",
                "Dasselbe Paket erneut empfangen oder bewusst doppelte Paket-ID prüfen.",
                "Duplikat-Merker verhindert erneute Verarbeitung; Bericht nennt die Sperre.",
                "Duplikat-Merker, Paketmonitor und Berichtprüfung.",
                "Paket-ID und Merkerdauer prüfen.",
                "bereit"),
            new(
                "SIM-MACK",
                "fehlendes Mesh-ACK",
                "Zielstation quittiert nicht oder Rückweg ist unterbrochen.",
                "Ausgangskorb plant Wiederholung oder meldet fehlgeschlagen nach Versuchslimit.",
                "Ausgangskorb, Retry-Zähler und Route.",
                "Rückweg, Nachbaralter und ACK-Fenster prüfen.",
                "bereit"),
            new(
                "SIM-NACK",
                "Datei-NACK/Resume",
                "Ein Datei-Chunk fehlt und wird gezielt angefordert.",
                "Nur fehlende Chunks werden erneut gesendet; vorhandene Chunks bleiben erledigt.",
                "Datei-Arbeitsliste, Sendepuffer und NACK-Details.",
                "Sendepuffer und Chunkbereich sichern.",
                "bereit"),
            new(
                "SIM-FB1",
                "Kanalbelegung",
                "Fremder gültiger FB1-Rahmen während Sendewunsch.",
                "TX wird verschoben; RX-Pegel allein löst keine Sperre aus.",
                "Kanalwächter-Ereignis und gehörter FB1-Rahmen.",
                "Horchfenster laufen lassen und spätere Fortsetzung prüfen.",
                "bereit"),
            new(
                "SIM-MF-ACK",
                "kein FB1-ACK",
                "Zwei-Stationen-FB1-Fall ohne ACK der Gegenstation protokollieren.",
                "Keine blinde Wiederholung; Timeout, Paket-ID, Gegenstation, Kanalbelegung und Audio/CAT-Lage werden notiert.",
                "Mehrstationsfall 01, Paketmonitor, ARQ-Status und Archiv beider Stationen.",
                "Timeout belegen, Kanal erneut prüfen und erst danach gezielte Wiederholung entscheiden.",
                "bereit"),
            new(
                "SIM-MF-KANAL",
                "blockierter Kanal vor TX",
                "Vor einem Mehrstationsschritt einen gültigen fremden FB1-Rahmen im Horchfenster annehmen.",
                "Der Schritt bleibt wartend; keine Aussendung und keine Ergebnisübernahme ohne freie Frequenz.",
                "Kanalwächter-Ereignis, FB1-Horchfenster, Startfreigabe und Testmodus-Schritt.",
                "Restwartezeit abwarten, Horchfenster erneut prüfen und den Versuch mit Zeitstempel fortsetzen.",
                "bereit"),
            new(
                "SIM-MF-ROUTE",
                "falsche Route",
                "Drei-Stationen-Fall mit unerwartetem Hop oder Zielroute statt geplanter Route A -> B -> C bewerten.",
                "Route wird eingefroren und als Abweichung dokumentiert; keine parallele Doppelsendung starten.",
                "Route/Hop, Mesh-ACK-Rückweg, Ausgangskorb und Archiv aller beteiligten Stationen.",
                "Nachbarlage aktualisieren, Route neu berechnen und den Fall erst nach sauberem Hop wiederholen.",
                "bereit"),
            new(
                "SIM-MF-LINK",
                "abgelaufener Mesh-Link",
                "Direkten Mesh- oder Weiterleitungsfall mit altem Nachbarlink vor dem Senden prüfen.",
                "Der Testmodus verlangt frische Erreichbarkeit; alte Links dürfen keinen echten TX freigeben.",
                "Nachbaralter, Mesh-Route, Link-Ablaufzeit und Statusbake-Nachweis.",
                "Statusbake abwarten, Route neu berechnen und alten Link im Bericht markieren.",
                "bereit")
        ];
    }

    /// <summary>
    /// Produces the seven numbered short-start steps, from the lead-station check through to
    /// securing the evidence package. Step statuses come from the input's status texts and from the
    /// derived multi-station, mesh-restart and file-restart statuses.
    /// </summary>
    public static IReadOnlyList<FunkbrueckeBetaKurzstartSchritt> ErzeugeKurzstart(
        FunkbrueckeFeldtestBetaEingang eingang)
    {
        // The multi-station status is computed once and reused. Step 3 falls back to it only when
        // no multi-station case has passed, while step 4 always uses it.
        var mehrstationsstatus = StatusFuerMehrstationsRollen(eingang);
        var mesh = StatusFuerMeshNeustart(eingang);
        // The threshold is six ready simulations, so 5 gives "Warnung" and 6 or more gives "OK".
        // The same rule appears in ErzeugeNachweisPaket and has to change in both places together.
        var simulationen = eingang.SimulationenBereit >= 6 ? "OK" : "Warnung";
        // Step 5 shows the stricter of the mesh-restart and file-restart statuses, so a problem in
        // either one shows up in that step.
        return
        [
            new(
                1,
                "Leitstation",
                "Version, Rufzeichen, Frequenz, Betriebsart, Leistung und Protokollstand mit allen Stationen abgleichen.",
                "Protokollstand und Stationsdaten stehen im Feldtestbericht.",
                StatusAusText(eingang.ProtokollStatus),
                "Protokoll-Tab prüfen und Stationsdaten in die Feldnotizen übernehmen."),
            new(
                2,
                "Station A",
                "Kanalprüfung, FB1-Horchfenster, Audioeingang und Not-Aus vor dem ersten TX prüfen.",
                "Kanalwächter zeigt ein prüfbares FB1-Horchfenster.",
                StatusAusText(eingang.KanalStatus),
                "Audioeingang starten, Kanalprüfung aktivieren und erst dann senden."),
            new(
                3,
                "Station A/B",
                "Kurzes ACK-pflichtiges FB1-Paket zwischen zwei Stationen senden.",
                "Nutzrahmen und ACK stehen in beiden Archiven.",
                eingang.MehrstationsOk >= 1 ? "OK" : mehrstationsstatus,
                "Zwei-Stationen-FB1-Fall durchführen und Ergebnis übernehmen."),
            new(
                4,
                "Station A/B/C",
                "Drei-Stationen-Weiterleitung mit Zwischenstation und Mesh-ACK prüfen.",
                "Route, Zielzustellung und Mesh-ACK sind im Ausgangskorb nachvollziehbar.",
                mehrstationsstatus,
                "Drei-Stationen-Fall durchführen oder vorbereiten."),
            new(
                5,
                "alle Stationen",
                "Programmneustart oder Wiederaufnahmefall mit offenem Ausgangskorb prüfen.",
                "Mesh-Neustartstatus und Datei-Wiederanlauf nennen offene, fällige und fortsetzbare Fälle.",
                StrengsterStatus([mesh, StatusFuerDateiWiederanlauf(eingang)]),
                "Ausgangskorb und Datei-Arbeitsliste nach Neustart prüfen."),
            new(
                6,
                "Testleitung",
                "Route, TTL, Duplikat, Mesh-ACK, NACK/Resume und belegten FB1-Kanal als Störfälle durchgehen.",
                "Alle sechs Simulationen sind in der Beta-Liste sichtbar.",
                simulationen,
                "Simulationen vor dem echten Feldversuch einmal besprechen."),
            new(
                7,
                "Leitstation",
                "Bericht, Exportübersicht, Archiv, Abnahme und Mehrstations-Ergebnisse als Nachweispaket sichern.",
                "Nachweispaket enthält alle Pflichtanlagen oder nennt offene Nacharbeit.",
                StatusAusText(eingang.BerichtStatus),
                "Feldtestbericht prüfen und fehlende Anlagen exportieren.")
        ];
    }

    /// <summary>
    /// Assembles the ten-entry evidence package. The string parameters are the evidence sources,
    /// and each is rated by StatusFuerNachweisquelle. When funkdatenPruefung is null, the
    /// radio-trace entry uses fallbacks based on the multi-station count.
    /// </summary>
    public static FunkbrueckeBetaNachweisPaket ErzeugeNachweisPaket(
        FunkbrueckeFeldtestBetaEingang eingang,
        string abnahmeprotokoll,
        string archivexport,
        string feldtestExport,
        string feldtestbericht,
        string mehrstationsErgebnisdatei,
        string protokollstand,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung = null)
    {
        var mesh = StatusFuerMeshNeustart(eingang);
        var simulationen = eingang.SimulationenBereit >= 6 ? "OK" : "Warnung";
        var dateiWiederanlauf = StatusFuerDateiWiederanlauf(eingang);
        // The fallback needs two passed multi-station cases for "OK". One case gives "Warnung",
        // and zero gives "offen". For example, MehrstationsOk = 1 without a check object yields
        // "Warnung".
        var funkdaten = funkdatenPruefung?.Status
            ?? (eingang.MehrstationsOk >= 2 ? "OK" : eingang.MehrstationsOk > 0 ? "Warnung" : "offen");
        // Without a check object, the finding shows the raw count, such as "1/3 OK", next to the
        // status derived above.
        var funkdatenBefund = funkdatenPruefung?.Kurzfassung
            ?? $"Mehrstations-Nachweise: {eingang.MehrstationsOk}/{eingang.MehrstationsGesamt} OK.";
        var funkdatenAktion = funkdatenPruefung?.NaechsteAktion
            ?? "Paket-ID, ACK, Route, Gegenstation, Codec und Archivnachweis je echtem Funkdurchlauf ergänzen.";
        // The report entry takes the stricter of the entered report status and the rating of the
        // report source. The multi-station entry always uses the count thresholds, even when a
        // radio-data check is supplied.
        FunkbrueckeBetaNachweisPaketEintrag[] eintraege =
        [
            new(
                "Abnahmeprotokoll",
                StatusFuerNachweisquelle(abnahmeprotokoll),
                abnahmeprotokoll,
                "Stationsdaten, CAT/PTT, Audio, Leistung, SWR und Probelauf.",
                "Abnahmeprotokoll nach Betriebsstart oder Probelauf speichern."),
            new(
                "Meldungsarchiv",
                StatusFuerNachweisquelle(archivexport),
                archivexport,
                "TX/RX-Rahmen, ACK/NACK, Mesh-ACK, Fehlerantworten und Zeitpunkte.",
                "FB1-Meldungsarchiv nach dem Versuch exportieren."),
            new(
                "Feldtest-Exportübersicht",
                StatusFuerNachweisquelle(feldtestExport),
                feldtestExport,
                "Ampel über Abnahme, Archiv, Mesh, Protokoll, Kurzstart und Beta.",
                "Feldtest-Exportübersicht als CSV/HTML erzeugen."),
            new(
                "Feldtestbericht",
                StrengsterStatus([StatusAusText(eingang.BerichtStatus), StatusFuerNachweisquelle(feldtestbericht)]),
                feldtestbericht,
                "Beobachtung, Ursache, Maßnahme, Ergebnis, Stationen, Anlagen und Beta-Auswertung.",
                "Bericht prüfen und als Markdown/HTML exportieren."),
            new(
                "Mehrstations-Ergebnisse",
                eingang.MehrstationsOk >= 2 ? "OK" : eingang.MehrstationsOk > 0 ? "Warnung" : "offen",
                mehrstationsErgebnisdatei,
                "Mindestens Zwei-Stationen-FB1 und eine Mesh-Weiterleitung mit Nachweis.",
                "Mehrstations-Testfälle ausfüllen und Ergebnis übernehmen."),
            new(
                "Echte Funkspuren",
                funkdaten,
                funkdatenBefund,
                "Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis sind je Funkdurchlauf nachvollziehbar.",
                funkdatenAktion),
            new(
                "Mesh-Neustartprüfung",
                mesh,
                eingang.MeshNeustartStatus,
                "Offene Zustellungen, fällige Wiederholungen und doppelte Paket-IDs.",
                "Ausgangskorb nach Neustart prüfen."),
            new(
                "Datei-Wiederanlauf",
                dateiWiederanlauf,
                eingang.DateiWiederanlaufStatus,
                "Sendepuffer, Datei-Arbeitsliste, offene NACKs, Resume-Bereitschaft und fehlende lokale Chunks.",
                "Datei-Wiederanlauf im Dateien-Tab prüfen."),
            new(
                "Simulationen",
                simulationen,
                $"{eingang.SimulationenBereit} Simulation(en)",
                "Route, TTL, Duplikat, Mesh-ACK, NACK/Resume und FB1-Kanalbelegung.",
                "Alle sechs Störfälle vor dem Feldversuch durchgehen."),
            new(
                "Protokollstand",
                StatusAusText(protokollstand),
                protokollstand,
                "FB1/Mesh-Arbeitsfassung, Labortrennung und kompatible Paketarten.",
                "Protokollstand mit allen beteiligten Stationen abgleichen.")
        ];
        // The package status is the strictest status across all ten entries.
        var status = StrengsterStatus(eintraege.Select(eintrag => eintrag.Status).ToArray());
        // Any entry whose normalised status is not "OK" (ignoring case) counts as open. This
        // includes "offen" entries that are neither a block nor a warning.
        var offen = eintraege.Count(eintrag => !StatusAusText(eintrag.Status).Equals("OK", System.StringComparison.OrdinalIgnoreCase));
        // Only blocks and then warnings can supply the next action. If every entry is OK or merely
        // "offen", the default export text is returned.
        var naechsteAktion = eintraege.Where(eintrag => IstSperre(eintrag.Status))
                .Concat(eintraege.Where(eintrag => IstWarnung(eintrag.Status)))
                .Select(eintrag => $"{eintrag.Name}: {eintrag.NaechsteAktion}")
                .FirstOrDefault()
            ?? "Nachweispaket exportieren und mit den beteiligten Stationen abgleichen.";
        // The completeness figure is the entry count minus the open entries. For example, 10
        // entries with 3 open give "7/10 vollständig, 3 offen".
        return new FunkbrueckeBetaNachweisPaket(
            status,
            $"Beta-Nachweispaket: {eintraege.Length - offen}/{eintraege.Length} vollständig, {offen} offen oder auffällig.",
            naechsteAktion,
            eintraege);
    }

    /// <summary>
    /// Rates the five technical prerequisites for the first transmission, CAT/PTT, audio, channel
    /// check, FB1 listening window and TX locks, each from its raw status text. It reports whether
    /// the start is released.
    /// </summary>
    public static FunkbrueckeBetaTechnischeStartfreigabe ErzeugeTechnischeStartfreigabe(
        string catPttStatus,
        string audioRxStatus,
        string kanalpruefungStatus,
        string fb1HorchfensterStatus,
        string txSperrenStatus)
    {
        // The raw status text is kept next to the derived status of each point. The fixed
        // requirement and action texts say what must hold and what to do next.
        FunkbrueckeBetaTechnischeStartfreigabePruefpunkt[] punkte =
        [
            new(
                "CAT/PTT",
                StatusAusTechnischemText(catPttStatus),
                catPttStatus,
                "FT-991A-Status muss gelesen sein, PTT muss aus sein und echte PTT muss bewusst freigegeben oder als Simulation dokumentiert sein.",
                "CAT verbinden, Status lesen, DATA-USB prüfen und PTT vor Start ausschalten."),
            new(
                "Audio/RX",
                StatusAusTechnischemText(audioRxStatus),
                audioRxStatus,
                "Audioeingang, Audioausgang, Live-RX, Pegelreserve und FB1-Demodulation müssen vor dem Feldversuch verwendbar sein.",
                "Audioeingang starten, Ausgang wählen, Live-RX aktivieren und Pegelreserve prüfen."),
            new(
                "Kanalprüfung",
                StatusAusTechnischemText(kanalpruefungStatus),
                kanalpruefungStatus,
                "Vor jeder Aussendung muss die automatische Kanalprüfung aktiv sein und es darf keine aktuelle FB1-Kanalsperre blockieren.",
                "Kanalprüfung aktivieren und bei fremdem FB1-Rahmen die Restwartezeit abwarten."),
            new(
                "FB1-Horchfenster",
                StatusAusTechnischemText(fb1HorchfensterStatus),
                fb1HorchfensterStatus,
                "Vor TX wird ausschließlich auf gültige FB1-Rahmen gehört; der RX-Pegel allein entscheidet nicht.",
                "FB1-Horchfenster und Audioeingang aktivieren, dann erneut auf gültige FB1-Rahmen hören."),
            new(
                "TX-Sperren",
                StatusAusTechnischemText(txSperrenStatus),
                txSperrenStatus,
                "PTT-Sperre bei Warnung, Profilgrenzen, Frequenzwarnung und TX-Watchdog müssen aktiv und unauffällig sein.",
                "PTT-Sperren aktivieren, Profilwarnungen klären und Watchdog-Limit prüfen.")
        ];
        // The overall status is the strictest status among the five points.
        var status = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        // Points that are neither warnings nor blocks are reported as OK in the summary below.
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = punkte.Count(punkt => IstSperre(punkt.Status));
        // The blocking point is the first block in list order, or else the first warning. Both the
        // finding and the next action are taken from it, so they always refer to the same area.
        FunkbrueckeBetaTechnischeStartfreigabePruefpunkt? blockierend =
            punkte.Where(punkt => IstSperre(punkt.Status)).Concat(punkte.Where(punkt => IstWarnung(punkt.Status))).FirstOrDefault();
        // With no blocking point, the action is to record the release and start the first radio
        // case.
        var naechsteAktion = blockierend is null
            ? "Technische Startfreigabe im Testleiter-Protokoll nennen und den ersten Funkfall starten."
            : $"{blockierend.Bereich}: {blockierend.NaechsteAktion}";
        var befund = blockierend is null
            ? "Keine technische Sperre offen."
            : $"{blockierend.Bereich}: {blockierend.Befund}";
        // The release flag is true only when the combined status equals "OK" ignoring case, so a
        // single warning already withholds it.
        return new FunkbrueckeBetaTechnischeStartfreigabe(
            status,
            status.Equals("OK", System.StringComparison.OrdinalIgnoreCase),
            $"Technische Startfreigabe: {punkte.Length - warnungen - sperren}/{punkte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            befund,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Turns each check point of an existing start release into a numbered dry-run step, starting
    /// at 1. It keeps the area, status and pre-TX requirement, and adds a per-area simulation text.
    /// </summary>
    public static FunkbrueckeBetaTechnikVorstartProbelauf ErzeugeTechnikVorstartProbelauf(
        FunkbrueckeBetaTechnischeStartfreigabe technischeStartfreigabe)
    {
        // A point whose status is exactly "OK" (case-sensitive) gets the instruction to document
        // the step without PTT or transmission. Any other status carries over the point's own next
        // action.
        var schritte = technischeStartfreigabe.Pruefpunkte
            .Select((punkt, index) => new FunkbrueckeBetaTechnikVorstartProbelaufSchritt(
                index + 1,
                punkt.Bereich,
                punkt.Status,
                ErzeugeTechnikVorstartSimulation(punkt.Bereich),
                punkt.PflichtVorTx,
                punkt.Status == "OK" ? "Trockenlaufpunkt dokumentieren; keine PTT und keine Aussendung auslösen." : punkt.NaechsteAktion))
            .ToArray();
        // The steps are aggregated again rather than reusing the release's counts. The figures
        // therefore reflect the step list, which has the same statuses.
        var status = StrengsterStatus(schritte.Select(schritt => schritt.Status).ToArray());
        var warnungen = schritte.Count(schritt => IstWarnung(schritt.Status));
        var sperren = schritte.Count(schritt => IstSperre(schritt.Status));
        // As in the start release, a block takes precedence over a warning when choosing which
        // step is reported.
        FunkbrueckeBetaTechnikVorstartProbelaufSchritt? blockierend =
            schritte.Where(schritt => IstSperre(schritt.Status)).Concat(schritte.Where(schritt => IstWarnung(schritt.Status))).FirstOrDefault();
        // The second argument is constant, so every dry run is built with that flag set to true
        // whatever its status. The summary always states that nothing is transmitted.
        return new FunkbrueckeBetaTechnikVorstartProbelauf(
            status,
            true,
            $"Technik-Vorstart-Probelauf: {schritte.Length - warnungen - sperren}/{schritte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), keine Aussendung.",
            blockierend is null ? "Keine technische Sperre im Vorstart-Probelauf." : $"{blockierend.Bereich}: {blockierend.Status}, {blockierend.NaechsteAktion}",
            blockierend is null ? "Technik-Vorstart-Probelauf ohne Aussendung im Startprotokoll nennen." : $"{blockierend.Bereich}: {blockierend.NaechsteAktion}",
            schritte);
    }
}
