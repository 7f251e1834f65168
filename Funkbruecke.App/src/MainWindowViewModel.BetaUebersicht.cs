/*
 * Recomputes every beta field-test overview of the main window view model in one pass and
 * publishes the results to bound collections and status texts. A few root results are built first
 * and threaded forward: the beta input, the radio-data check and the mesh restart check. Most
 * later steps receive earlier results as arguments, so the calls must stay in this order.
 * List-shaped results are mirrored by clearing a collection and adding one row wrapper per entry,
 * and summaries become "Status: Kurzfassung … Nächster Schritt: …" texts. The start-map
 * cross-check, start decision and start protocol are computed twice, first without the start
 * protocol and run plan and then with them. The long FB2 and field-run tail forms chains in which
 * most results are handed to a matching Uebernehme method and fed into the next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Takes no input and returns nothing. It reads view-model state through the Erzeuge helpers
    /// and writes only to view-model properties, collections and three private fields. Every
    /// collection is cleared before it is refilled, so calling this again replaces the earlier rows
    /// instead of appending to them. If a step throws, the pass stops: properties set before that
    /// step are already updated and those after it keep their previous values.
    /// </summary>
    private void AktualisiereFeldtestBetaUebersicht()
    {
        // The beta input is the common root for the early part. It feeds the checklist, short
        // start, evidence package, start check, resumption check, test mode, start package,
        // field-team checklist and release check below.
        FunkbrueckeFeldtestBetaEingang betaEingang = ErzeugeFeldtestBetaEingang();
        // The radio-data check is reused far down. Its Spuren and Nacharbeiten fill two lists
        // here. The same object is also passed to the evidence package, field-team checklist,
        // release check, lock resolution, run-through, open field-test data, next radio work
        // point, real-trial preparation, post-trial evaluation and the field-run closing rework.
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        // Within this method the mesh restart check is independent of every other result and only
        // becomes the MeshNeustartStatus text.
        MeshAusgangskorbNeustartPruefung meshNeustartPruefung = ErzeugeMeshNeustartPruefung();
        // With Status "OK", Kurzfassung "Korb leer." and NaechsteAktion "Keine.", the text reads
        // "OK: Korb leer. Nächster Schritt: Keine.". Only a space separates the short form from
        // the fixed phrase.
        MeshNeustartStatus = $"{meshNeustartPruefung.Status}: {meshNeustartPruefung.Kurzfassung} Nächster Schritt: {meshNeustartPruefung.NaechsteAktion}";

        // The simulations take no argument, so this list does not depend on the beta input or on
        // any other result computed here.
        IReadOnlyList<FunkbrueckeFeldtestSimulationFall> feldtestSimulationen =
            FunkbrueckeFeldtestBeta.ErzeugeSimulationen();
        // Clearing first keeps the bound list equal to the freshly built result. Without it, each
        // refresh would append a second copy of every row.
        FeldtestSimulationen.Clear();
        foreach (FunkbrueckeFeldtestSimulationFall feldtestSimulation in feldtestSimulationen)
        {
            FeldtestSimulationen.Add(new FeldtestSimulationZeile(feldtestSimulation));
        }

        // Count is the number of simulation cases returned. For example, 4 cases give
        // "Feldtest-Simulationen: 4 Fall/Fälle vorbereitet.", and an empty list gives 0.
        FeldtestSimulationStatus = $"Feldtest-Simulationen: {feldtestSimulationen.Count} Fall/Fälle vorbereitet.";

        // The checklist comes from the beta input and is condensed into the ampel. The ampel
        // therefore summarises exactly the checkpoints that are mirrored into
        // FeldtestBetaCheckliste here.
        IReadOnlyList<FunkbrueckeFeldtestBetaCheckpunkt> feldtestCheckliste =
            FunkbrueckeFeldtestBeta.ErzeugeCheckliste(betaEingang);
        FunkbrueckeFeldtestBetaAmpel feldtestAmpel = FunkbrueckeFeldtestBeta.ErzeugeAmpel(feldtestCheckliste);
        FeldtestBetaCheckliste.Clear();
        foreach (FunkbrueckeFeldtestBetaCheckpunkt checkpunkt in feldtestCheckliste)
        {
            FeldtestBetaCheckliste.Add(new FeldtestBetaCheckpunktZeile(checkpunkt));
        }

        FeldtestBetaStatus =
            $"{feldtestAmpel.Status}: {feldtestAmpel.Kurzfassung} Nächster Schritt: {feldtestAmpel.NaechsteAktion}";

        // The radio traces come straight from the radio-data check built at the start. The list is
        // rebuilt before its status text is written.
        FeldtestBetaFunkspuren.Clear();
        foreach (FunkbrueckeBetaFunkspur funkspur in funkdatenPruefung.Spuren)
        {
            FeldtestBetaFunkspuren.Add(new FeldtestBetaFunkspurZeile(funkspur));
        }

        FeldtestBetaFunkdatenStatus =
            $"{funkdatenPruefung.Status}: {funkdatenPruefung.Kurzfassung} Nächster Schritt: {funkdatenPruefung.NaechsteAktion}";

        FeldtestBetaFunkspurNacharbeiten.Clear();
        foreach (FunkbrueckeBetaFunkspurNacharbeit nacharbeit in funkdatenPruefung.Nacharbeiten)
        {
            FeldtestBetaFunkspurNacharbeiten.Add(new FeldtestBetaFunkspurNacharbeitZeile(nacharbeit));
        }

        // Picks the first rework item whose Freigabestatus is not "erledigt", compared ordinally
        // and case-insensitively, so "Erledigt" also counts as done. The result is null when every
        // item is done or the list is empty.
        FunkbrueckeBetaFunkspurNacharbeit? naechsteNacharbeit = funkdatenPruefung.Nacharbeiten.FirstOrDefault(
            nacharbeit => !nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase));
        // There are three cases. With no items, the fixed OK text is used. Otherwise the text
        // shows the count of all items and of those whose status equals "blockierend offen", then
        // the next open item's action. Example: statuses "erledigt", "blockierend offen", "offen"
        // give "3 Nacharbeitspunkt(e): 1 blockierend offen." with the second item's action. If all
        // items are done, naechsteNacharbeit is null and the archiving hint is used instead.
        FeldtestBetaFunkspurNacharbeitStatus = funkdatenPruefung.Nacharbeiten.Count == 0
            ? "OK: Funkspur-Nacharbeit enthält keine offenen Pflichtfelder."
            : $"{funkdatenPruefung.Nacharbeiten.Count} Nacharbeitspunkt(e): {funkdatenPruefung.Nacharbeiten.Count(nacharbeit => nacharbeit.Freigabestatus.Equals("blockierend offen", StringComparison.OrdinalIgnoreCase))} blockierend offen. Nächster Schritt: {naechsteNacharbeit?.NaechsteAktion ?? "Nacharbeitsliste mit Bericht und Exportübersicht archivieren."}";

        // The short-start steps depend only on the beta input. Only their Status values are passed
        // to FormatiereBetaListenStatus, which builds the summary under the label
        // "Beta-Kurzstart".
        IReadOnlyList<FunkbrueckeBetaKurzstartSchritt> betaKurzstart =
            FunkbrueckeFeldtestBeta.ErzeugeKurzstart(betaEingang);
        FeldtestBetaKurzstartSchritte.Clear();
        foreach (FunkbrueckeBetaKurzstartSchritt schritt in betaKurzstart)
        {
            FeldtestBetaKurzstartSchritte.Add(new FeldtestBetaKurzstartZeile(schritt));
        }

        FeldtestBetaKurzstartStatus = FormatiereBetaListenStatus(
            "Beta-Kurzstart",
            betaKurzstart.Select(schritt => schritt.Status));

        // The evidence package combines the beta input with the radio-data check. It is later
        // passed to the start check, test mode, start package and release check, so it must exist
        // before them.
        FunkbrueckeBetaNachweisPaket nachweisPaket = ErzeugeFeldtestBetaNachweisPaket(
            betaEingang,
            funkdatenPruefung);
        FeldtestBetaNachweisPaket.Clear();
        foreach (FunkbrueckeBetaNachweisPaketEintrag eintrag in nachweisPaket.Eintraege)
        {
            FeldtestBetaNachweisPaket.Add(new FeldtestBetaNachweisPaketZeile(eintrag));
        }

        FeldtestBetaNachweisPaketStatus =
            $"{nachweisPaket.Status}: {nachweisPaket.Kurzfassung} Nächster Schritt: {nachweisPaket.NaechsteAktion}";

        // The technical start release is created without arguments and published at once. The same
        // object is reused for the pre-start dry run, start check, start map, both start-map
        // documents and the practical start.
        FunkbrueckeBetaTechnischeStartfreigabe funkStartfreigabe =
            ErzeugeFeldtestBetaTechnischeStartfreigabe();
        UebernehmeFeldtestBetaTechnischeStartfreigabe(funkStartfreigabe);

        // The pre-start dry run is derived from the technical start release, so it must follow it.
        // It is later passed to the start map, open field-test data, compact start status and both
        // start-map documents.
        FunkbrueckeBetaTechnikVorstartProbelauf technikProbelauf =
            ErzeugeFeldtestBetaTechnikVorstartProbelauf(funkStartfreigabe);
        UebernehmeFeldtestBetaTechnikVorstartProbelauf(technikProbelauf);

        // The start check needs the beta input, evidence package and technical start release. Its
        // result then goes into the test mode, start package and release check below.
        FunkbrueckeBetaStartcheck betaStartcheck = ErzeugeFeldtestBetaStartcheck(
            betaEingang,
            nachweisPaket,
            funkStartfreigabe);
        FeldtestBetaStartcheckPruefpunkte.Clear();
        foreach (FunkbrueckeBetaStartcheckPruefpunkt pruefpunkt in betaStartcheck.Pruefpunkte)
        {
            FeldtestBetaStartcheckPruefpunkte.Add(new FeldtestBetaStartcheckZeile(pruefpunkt));
        }

        // DarfStarten selects the wording. True yields "Start freigegeben.", and false yields
        // "Start nicht freigegeben.".
        FeldtestBetaStartcheckStatus =
            $"{betaStartcheck.Status}: {betaStartcheck.Kurzfassung} Start {(betaStartcheck.DarfStarten ? "freigegeben" : "nicht freigegeben")}. Nächster Schritt: {betaStartcheck.NaechsteAktion}";

        // The resumption check depends only on the beta input and is reused only by the start
        // package. DarfFortsetzen chooses between "erlaubt" and "gesperrt" in its status text.
        FunkbrueckeBetaWiederaufnahmePruefung betaWiederaufnahme =
            FunkbrueckeFeldtestBeta.ErzeugeWiederaufnahmePruefung(betaEingang);
        FeldtestBetaWiederaufnahmePruefpunkte.Clear();
        foreach (FunkbrueckeBetaWiederaufnahmePruefpunkt pruefpunkt in betaWiederaufnahme.Pruefpunkte)
        {
            FeldtestBetaWiederaufnahmePruefpunkte.Add(new FeldtestBetaWiederaufnahmeZeile(pruefpunkt));
        }

        FeldtestBetaWiederaufnahmeStatus =
            $"{betaWiederaufnahme.Status}: {betaWiederaufnahme.Kurzfassung} Fortsetzung {(betaWiederaufnahme.DarfFortsetzen ? "erlaubt" : "gesperrt")}. Nächster Schritt: {betaWiederaufnahme.NaechsteAktion}";

        // This is the uncoupled multi-station test mode. It feeds the start package, field-team
        // checklist, release check, run-through, open field-test data and general rehearsal. It is
        // published once and later replaced by the version coupled with the field-trial start
        // release.
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> mehrstationsTestmodus =
            FunkbrueckeFeldtestBeta.ErzeugeTestmodus(betaEingang, betaStartcheck, nachweisPaket);

        // The start package gathers five earlier results. FeldversuchStartklar selects "startklar"
        // or "nicht startklar" in its status text.
        FunkbrueckeBetaStartpaket betaStartpaket = ErzeugeFeldtestBetaStartpaket(
            betaEingang,
            betaStartcheck,
            nachweisPaket,
            betaWiederaufnahme,
            mehrstationsTestmodus);
        FeldtestBetaStartpaketEintraege.Clear();
        foreach (FunkbrueckeBetaStartpaketEintrag eintrag in betaStartpaket.Eintraege)
        {
            FeldtestBetaStartpaketEintraege.Add(new FeldtestBetaStartpaketZeile(eintrag));
        }

        FeldtestBetaStartpaketStatus =
            $"{betaStartpaket.Status}: {betaStartpaket.Kurzfassung} Start {(betaStartpaket.FeldversuchStartklar ? "startklar" : "nicht startklar")}. Nächster Schritt: {betaStartpaket.NaechsteAktion}";

        // The field-team checklist combines the beta input, start package, uncoupled test mode and
        // radio-data check. FeldteamStartklar prints "ohne Sperre" when true and "gesperrt" when
        // false.
        FunkbrueckeBetaFeldteamCheckliste feldteamCheckliste = ErzeugeFeldtestBetaFeldteamCheckliste(
            betaEingang,
            betaStartpaket,
            mehrstationsTestmodus,
            funkdatenPruefung);
        FeldtestBetaFeldteamCheckliste.Clear();
        foreach (FunkbrueckeBetaFeldteamCheckpunkt checkpunkt in feldteamCheckliste.Checkpunkte)
        {
            FeldtestBetaFeldteamCheckliste.Add(new FeldtestBetaFeldteamZeile(checkpunkt));
        }

        FeldtestBetaFeldteamStatus =
            $"{feldteamCheckliste.Status}: {feldteamCheckliste.Kurzfassung} Feldteam {(feldteamCheckliste.FeldteamStartklar ? "ohne Sperre" : "gesperrt")}. Nächster Schritt: {feldteamCheckliste.NaechsteAktion}";

        // The release check is the widest early aggregate and takes seven earlier results. It then
        // feeds lock resolution, run-through, organisation check, start map, open field-test data
        // and the compact start status.
        FunkbrueckeBetaReleasecheck betaReleasecheck = ErzeugeFeldtestBetaReleasecheck(
            betaEingang,
            nachweisPaket,
            betaStartcheck,
            betaStartpaket,
            feldteamCheckliste,
            mehrstationsTestmodus,
            funkdatenPruefung);
        FeldtestBetaReleasecheckPruefpunkte.Clear();
        foreach (FunkbrueckeBetaReleasecheckPruefpunkt pruefpunkt in betaReleasecheck.Pruefpunkte)
        {
            FeldtestBetaReleasecheckPruefpunkte.Add(new FeldtestBetaReleasecheckZeile(pruefpunkt));
        }

        FeldtestBetaReleasecheckStatus =
            $"{betaReleasecheck.Status}: {betaReleasecheck.Kurzfassung} Beta-Start {(betaReleasecheck.BetaStartBereit ? "bereit" : "nicht bereit")}. Nächster Schritt: {betaReleasecheck.NaechsteAktion}";

        // Lock resolution is derived only from the release check and the radio-data check. Its
        // entries are mirrored into FeldtestBetaSperrenAufloesungen.
        FunkbrueckeBetaSperrenAufloesung sperrenAufloesung = FunkbrueckeFeldtestBeta.ErzeugeSperrenAufloesung(
            betaReleasecheck,
            funkdatenPruefung);
        FeldtestBetaSperrenAufloesungen.Clear();
        foreach (FunkbrueckeBetaSperrenAufloesungEintrag eintrag in sperrenAufloesung.Eintraege)
        {
            FeldtestBetaSperrenAufloesungen.Add(new FeldtestBetaSperrenAufloesungZeile(eintrag));
        }

        FeldtestBetaSperrenAufloesungStatus =
            $"{sperrenAufloesung.Status}: {sperrenAufloesung.Kurzfassung} Nächster Schritt: {sperrenAufloesung.NaechsteAktion}";

        // Publishes the uncoupled test mode. The same method is called again later with the
        // coupled list, so the coupled version is what remains when the pass ends.
        UebernehmeFeldtestMehrstationsTestmodus(mehrstationsTestmodus);

        // The run-through combines the start package, field-team checklist, radio-data check,
        // release check and test mode. DurchlaufBereit picks "bereit" or "nicht bereit".
        var durchlauf = ErzeugeFeldtestBetaFeldversuchDurchlauf(
            betaStartpaket,
            feldteamCheckliste,
            funkdatenPruefung,
            betaReleasecheck,
            mehrstationsTestmodus);
        FeldtestBetaFeldversuchDurchlaufPunkte.Clear();
        foreach (var punkt in durchlauf.Punkte)
        {
            FeldtestBetaFeldversuchDurchlaufPunkte.Add(new FeldtestBetaFeldversuchDurchlaufZeile(punkt));
        }
        FeldtestBetaFeldversuchDurchlaufStatus = $"{durchlauf.Status}: {durchlauf.Kurzfassung} Durchlauf {(durchlauf.DurchlaufBereit ? "bereit" : "nicht bereit")}. Nächster Schritt: {durchlauf.NaechsteAktion}";

        // The organisation check builds on the run-through, so it must come after it. V090Bereit
        // selects "organisatorisch bereit" or "noch nicht bereit" after the fixed "v0.9.0" label.
        var v090Organisationscheck = ErzeugeFeldtestBetaV090Organisationscheck(
            betaStartpaket,
            feldteamCheckliste,
            betaReleasecheck,
            durchlauf);
        FeldtestBetaV090OrganisationsPruefpunkte.Clear();
        foreach (var pruefpunkt in v090Organisationscheck.Pruefpunkte)
        {
            FeldtestBetaV090OrganisationsPruefpunkte.Add(
                new FeldtestBetaV090OrganisationscheckZeile(pruefpunkt));
        }
        FeldtestBetaV090OrganisationscheckStatus =
            $"{v090Organisationscheck.Status}: {v090Organisationscheck.Kurzfassung} v0.9.0 {(v090Organisationscheck.V090Bereit ? "organisatorisch bereit" : "noch nicht bereit")}. Nächster Schritt: {v090Organisationscheck.NaechsteAktion}";
        // The start map joins seven earlier results with the current FeldtestBerichtStatus
        // property. It also takes three helper calls made at this point: the export paths, the
        // protocol freeze evidence and the open-field pre-check.
        var startmappe = FunkbrueckeFeldtestBeta.ErzeugeStartmappe(
            betaStartpaket,
            feldteamCheckliste,
            durchlauf,
            v090Organisationscheck,
            betaReleasecheck,
            FeldtestBerichtStatus,
            ErzeugeBetaStartpaketExportpfade(),
            funkStartfreigabe,
            technikProbelauf,
            ErzeugeProtokollEinfrierNachweis(),
            ErzeugeFeldtestoffenVorpruefung());
        FeldtestBetaStartmappenEintraege.Clear();
        foreach (FunkbrueckeBetaStartmappenEintrag eintrag in startmappe.Eintraege)
        {
            FeldtestBetaStartmappenEintraege.Add(new FeldtestBetaStartmappenZeile(eintrag));
        }
        // StartmappeBereit chooses "nutzbar" or "nicht vollständig" for the status text.
        FeldtestBetaStartmappeStatus =
            $"{startmappe.Status}: {startmappe.Kurzfassung} Startmappe {(startmappe.StartmappeBereit ? "nutzbar" : "nicht vollständig")}. Nächster Schritt: {startmappe.NaechsteAktion}";
        // ErzeugeFeldtestoffenVorpruefung is called again here instead of reusing the value passed
        // to the start map, so this consumer gets the result of its own call.
        var offeneFeldtestdaten =
            FunkbrueckeFeldtestBeta.ErzeugeOffeneFeldtestdaten(
                betaStartpaket,
                feldteamCheckliste,
                funkdatenPruefung,
                betaReleasecheck,
                mehrstationsTestmodus,
                durchlauf,
                technikProbelauf,
                ErzeugeFeldtestoffenVorpruefung());
        FeldtestBetaOffeneFeldtestdaten.Clear();
        foreach (var aufgabe in offeneFeldtestdaten.Aufgaben)
        {
            FeldtestBetaOffeneFeldtestdaten.Add(
                new FeldtestBetaOffeneFeldtestdatenZeile(aufgabe));
        }

        // The focus list keeps at most five tasks that pass IstFeldtestFokusAufgabe, in the order
        // of Aufgaben. With eight matching tasks only the first five appear; with none the list
        // stays empty.
        FeldtestBetaOffeneFeldtestdatenFokus.Clear();
        foreach (FunkbrueckeBetaOffeneFeldtestAufgabe fokusAufgabe in offeneFeldtestdaten.Aufgaben
                     .Where(IstFeldtestFokusAufgabe)
                     .Take(5))
        {
            FeldtestBetaOffeneFeldtestdatenFokus.Add(
                new FeldtestBetaOffeneFeldtestdatenZeile(fokusAufgabe));
        }

        // Runs only after both the full list and the focus list have been refilled.
        AktualisiereFeldtestBetaOffeneFeldtestdatenFilter();

        FeldtestBetaOffeneFeldtestdatenStatus =
            $"{offeneFeldtestdaten.Status}: {offeneFeldtestdaten.Kurzfassung} Nächster Schritt: {offeneFeldtestdaten.NaechsteAktion}";

        // The first focus row is read only in the non-empty branch, so the empty case never
        // indexes [0]. The count shown is capped at five by the Take above.
        FeldtestBetaOffeneFeldtestdatenFokusStatus = FeldtestBetaOffeneFeldtestdatenFokus.Count == 0
            ? "OK: Keine blockierenden oder feldtestoffenen Feldtestdaten im Fokus."
            : $"{FeldtestBetaOffeneFeldtestdatenFokus.Count} Fokusaufgabe(n) mit Sperre oder Feldtestoffen-Beleg. Wichtigster Handgriff: {FeldtestBetaOffeneFeldtestdatenFokus[0].NaechsteAktion}";

        // The export package check takes no argument. It is reused by the general rehearsal, both
        // start-map documents, the v0.9.0 candidate, practical start, real-trial preparation,
        // post-trial evaluation and the field-run start package.
        var exportpaketPruefung = ErzeugeFeldtestBetaExportpaketPruefung();
        FeldtestBetaExportpaketPruefpunkte.Clear();
        foreach (var pruefpunkt in exportpaketPruefung.Pruefpunkte)
        {
            FeldtestBetaExportpaketPruefpunkte.Add(
                new FeldtestBetaExportpaketPruefungZeile(pruefpunkt));
        }

        // PaketVollstaendig selects "vollständig"; otherwise the text asks to check the package
        // with "prüfen".
        FeldtestBetaExportpaketPruefungStatus =
            $"{exportpaketPruefung.Status}: {exportpaketPruefung.Kurzfassung} Paket {(exportpaketPruefung.PaketVollstaendig ? "vollständig" : "prüfen")}. Nächster Schritt: {exportpaketPruefung.NaechsteAktion}";

        // The compact start status condenses the start map, run-through, organisation check,
        // release check, open field-test data and pre-start dry run. Unlike the other summaries,
        // its text also lists Hauptgruende between the short form and the next step.
        var startstatus = FunkbrueckeFeldtestBeta.ErzeugeKompaktenStartstatus(
            startmappe,
            durchlauf,
            v090Organisationscheck,
            betaReleasecheck,
            offeneFeldtestdaten,
            technikProbelauf);
        FeldtestBetaStartstatusKompakt =
            $"{startstatus.Status}: {startstatus.Kurzfassung} Gründe: {startstatus.Hauptgruende} Nächster Schritt: {startstatus.NaechsteAktion}";

        // The general rehearsal combines the start map, compact status, open data, export check
        // and uncoupled test mode. GeneralprobeBereit picks "möglich" or "nicht vollständig".
        var betaProbelauf = FunkbrueckeFeldtestBeta.ErzeugeBetaProbelauf(
            startmappe,
            startstatus,
            offeneFeldtestdaten,
            exportpaketPruefung,
            mehrstationsTestmodus);
        FeldtestBetaProbelaufSchritte.Clear();
        foreach (var schritt in betaProbelauf.Schritte)
        {
            FeldtestBetaProbelaufSchritte.Add(new FeldtestBetaProbelaufZeile(schritt));
        }

        FeldtestBetaProbelaufStatus =
            $"{betaProbelauf.Status}: {betaProbelauf.Kurzfassung} Generalprobe {(betaProbelauf.GeneralprobeBereit ? "möglich" : "nicht vollständig")}. Nächster Schritt: {betaProbelauf.NaechsteAktion}";

        // First pass of the start-map cross-check. The document is built with null for the start
        // protocol and the run plan because neither exists yet. The start protocol depends on the
        // decision this check leads to. The check also receives the report attachments, the
        // multi-station assessments and LetzterFeldtestStartmappeExport.
        var startmappenGegenpruefung = FunkbrueckeFeldtestBeta.ErzeugeStartmappenGegenpruefung(
            ErzeugeFeldtestBetaStartmappenDokument(
                startmappe,
                startstatus,
                offeneFeldtestdaten,
                exportpaketPruefung,
                betaProbelauf,
                null,
                null,
                funkStartfreigabe,
                technikProbelauf,
                ErzeugeProtokollEinfrierNachweis(),
                ErzeugeFeldtestoffenVorpruefung()),
            ErzeugeFeldtestBerichtAnlagen(),
            ErzeugeMehrstationsBewertungen(),
            LetzterFeldtestStartmappeExport);

        // Publishes the provisional cross-check. The final one, built after the run plan, is
        // published over it.
        UebernehmeFeldtestBetaStartmappenGegenpruefung(startmappenGegenpruefung);

        // Provisional start decision. ErzeugeFeldtestBerichtPruefungFuerBetaStartentscheidung is
        // given the same cross-check, so both inputs describe the same pass.
        FunkbrueckeBetaStartentscheidung betaStartentscheidung =
            FunkbrueckeFeldtestBeta.ErzeugeBetaStartentscheidung(
                startmappe,
                startstatus,
                startmappenGegenpruefung,
                ErzeugeFeldtestBerichtPruefungFuerBetaStartentscheidung(startmappenGegenpruefung),
                ErzeugeMehrstationsBewertungen());

        UebernehmeFeldtestBetaStartentscheidung(betaStartentscheidung);

        // The provisional protocol is written to the two start-protocol properties now and
        // replaced further down. The object is still needed because the field-trial start release
        // is derived from it.
        FunkbrueckeBetaStartprotokoll startprotokoll =
            ErzeugeFeldtestBetaStartprotokoll(betaStartentscheidung);
        FeldtestBetaStartprotokollStatus =
            $"{startprotokoll.Status}: {startprotokoll.Kurzfassung} Nächster Schritt: {startprotokoll.NaechsteAktion}";
        // Protokollzeile is published as it comes. The final protocol's line overwrites it later
        // in this method.
        FeldtestBetaStartprotokollZeile = startprotokoll.Protokollzeile;

        // The field-trial start release is derived from the provisional protocol and is not
        // rebuilt after the final one. Later steps such as the v0.9.0 candidate and the run plan
        // therefore receive this object.
        FunkbrueckeBetaFeldversuchsStartfreigabe feldversuchsStartfreigabe =
            ErzeugeFeldtestBetaFeldversuchsStartfreigabe(startprotokoll);
        FeldtestBetaFeldversuchsStartfreigabeStatus =
            $"{feldversuchsStartfreigabe.Status}: {feldversuchsStartfreigabe.Kurzfassung} Nächster Schritt: {feldversuchsStartfreigabe.NaechsteAktion}";
        // Startzeit is interpolated in its string form behind the fixed "Startzeit: " prefix.
        FeldtestBetaFeldversuchsStartzeit = $"Startzeit: {feldversuchsStartfreigabe.Startzeit}";
        FeldtestBetaFeldversuchsStartfreigabePunkte.Clear();
        foreach (FunkbrueckeBetaFeldversuchsStartfreigabePruefpunkt pruefpunkt in feldversuchsStartfreigabe.Pruefpunkte)
        {
            FeldtestBetaFeldversuchsStartfreigabePunkte.Add(new FeldtestBetaFeldversuchsStartfreigabeZeile(pruefpunkt));
        }

        // Couples the test mode with the start release. From here on, the coupled list replaces
        // the uncoupled one for every consumer in this method.
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> gekoppelterMehrstationsTestmodus =
            FunkbrueckeFeldtestBeta.VerknuepfeTestmodusMitStartfreigabe(
                mehrstationsTestmodus,
                feldversuchsStartfreigabe);

        // Both private fields hold the latest release and coupled test mode after the method
        // returns. They are assigned before the coupled list is published.
        _letzteFeldtestBetaFeldversuchsStartfreigabe = feldversuchsStartfreigabe;
        _letzterFeldtestBetaGekoppelterTestmodus = gekoppelterMehrstationsTestmodus;
        UebernehmeFeldtestMehrstationsTestmodus(gekoppelterMehrstationsTestmodus);

        FunkbrueckeBetaNaechsterFunkarbeitspunkt naechsterFunkarbeitspunkt =
            ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt(
                feldversuchsStartfreigabe,
                gekoppelterMehrstationsTestmodus,
                funkdatenPruefung,
                offeneFeldtestdaten);

        // The work point is also kept in a field. The open-flag is true only when the work point
        // allows opening a multi-station case and also names a case number. A flag set without a
        // number therefore stays false.
        _letzterFeldtestBetaNaechsterFunkarbeitspunkt = naechsterFunkarbeitspunkt;
        FeldtestBetaNaechsterFunkarbeitspunktKannOeffnen =
            naechsterFunkarbeitspunkt.KannMehrstationsfallOeffnen
            && naechsterFunkarbeitspunkt.MehrstationsFallNummer.HasValue;
        // Repeating the HasValue check keeps .Value from throwing. The number is padded to two
        // digits: 7 becomes "Fall 07" and 12 stays "Fall 12". Without an openable case the suffix
        // is empty.
        string direktErfassung = FeldtestBetaNaechsterFunkarbeitspunktKannOeffnen
            && naechsterFunkarbeitspunkt.MehrstationsFallNummer.HasValue
            ? $" · direkte Erfassung Fall {naechsterFunkarbeitspunkt.MehrstationsFallNummer.Value:00}"
            : "";
        // Status, short form and next action of the work point. The detail and instruction
        // properties below carry station, phase, source, required evidence and the work
        // instruction.
        FeldtestBetaNaechsterFunkarbeitspunktStatus =
            $"{naechsterFunkarbeitspunkt.Status}: {naechsterFunkarbeitspunkt.Kurzfassung} Nächster Schritt: {naechsterFunkarbeitspunkt.NaechsteAktion}";
        // Joins station, phase, source and required evidence with " · " separators and appends the
        // optional direct-capture suffix.
        FeldtestBetaNaechsterFunkarbeitspunktDetail =
            $"{naechsterFunkarbeitspunkt.Station} · {naechsterFunkarbeitspunkt.Phase} · {naechsterFunkarbeitspunkt.Quelle} · {naechsterFunkarbeitspunkt.Pflichtnachweis}{direktErfassung}";
        FeldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung = naechsterFunkarbeitspunkt.Arbeitsanweisung;

        // The run plan needs the field-trial start release, the coupled test mode and the next
        // work point. That is why the first start-map document could not include it.
        FunkbrueckeBetaFeldversuchsAblauf feldversuchsAblauf = ErzeugeFeldtestBetaFeldversuchsAblauf(
            feldversuchsStartfreigabe,
            gekoppelterMehrstationsTestmodus,
            naechsterFunkarbeitspunkt);
        UebernehmeFeldtestBetaFeldversuchsAblauf(feldversuchsAblauf);

        // Second pass. The slots that were null before are now filled with the provisional start
        // protocol and the run plan. The other arguments are the same results as in the first
        // pass, and the two helper calls are made again.
        FunkbrueckeBetaStartmappenDokument finaleStartmappe = ErzeugeFeldtestBetaStartmappenDokument(
            startmappe,
            startstatus,
            offeneFeldtestdaten,
            exportpaketPruefung,
            betaProbelauf,
            startprotokoll,
            feldversuchsAblauf,
            funkStartfreigabe,
            technikProbelauf,
            ErzeugeProtokollEinfrierNachweis(),
            ErzeugeFeldtestoffenVorpruefung());
        // The final cross-check is built by the instance helper from the document alone, unlike
        // the first pass, which passed attachments, assessments and the last export explicitly. It
        // is then published over the provisional one.
        FunkbrueckeBetaStartmappenGegenpruefung finaleStartmappenGegenpruefung =
            ErzeugeFeldtestBetaStartmappenGegenpruefung(finaleStartmappe);
        UebernehmeFeldtestBetaStartmappenGegenpruefung(finaleStartmappenGegenpruefung);

        // The decision is recomputed against the final cross-check with the same start map and
        // start status. Its publication replaces the provisional decision.
        FunkbrueckeBetaStartentscheidung finaleStartentscheidung =
            FunkbrueckeFeldtestBeta.ErzeugeBetaStartentscheidung(
                startmappe,
                startstatus,
                finaleStartmappenGegenpruefung,
                ErzeugeFeldtestBerichtPruefungFuerBetaStartentscheidung(finaleStartmappenGegenpruefung),
                ErzeugeMehrstationsBewertungen());
        UebernehmeFeldtestBetaStartentscheidung(finaleStartentscheidung);

        // The final protocol overwrites the status text and protocol line written earlier. This
        // protocol, not the provisional one, feeds the FB2 start-protocol coupling and the
        // field-run checklist plan.
        FunkbrueckeBetaStartprotokoll finalesStartprotokoll =
            ErzeugeFeldtestBetaStartprotokoll(finaleStartentscheidung);
        FeldtestBetaStartprotokollStatus =
            $"{finalesStartprotokoll.Status}: {finalesStartprotokoll.Kurzfassung} Nächster Schritt: {finalesStartprotokoll.NaechsteAktion}";
        FeldtestBetaStartprotokollZeile = finalesStartprotokoll.Protokollzeile;

        // The v0.9.0 candidate receives the final decision twice: once directly and once through
        // the release situation derived from it inline. It also takes the start release, run plan,
        // work point and export check.
        FunkbrueckeBetaV090Startkandidat finalerV090Startkandidat =
            FunkbrueckeFeldtestBeta.ErzeugeV090Startkandidat(
                finaleStartentscheidung,
                FunkbrueckeFeldtestBeta.ErzeugeFeldversuchsFreigabeLage(finaleStartentscheidung),
                feldversuchsStartfreigabe,
                feldversuchsAblauf,
                naechsterFunkarbeitspunkt,
                exportpaketPruefung);
        UebernehmeFeldtestBetaV090Startkandidat(finalerV090Startkandidat);

        // The practical start opens the trial chain. Its protocol feeds the real-trial
        // preparation, which together with the post-trial evaluation builds the run card.
        // Practical start, preparation and run card return later in the field-run start package.
        FunkbrueckeBetaPraxisstart praxisstart =
            FunkbrueckeFeldtestBeta.ErzeugePraxisstart(
                finalerV090Startkandidat,
                funkStartfreigabe,
                feldteamCheckliste,
                naechsterFunkarbeitspunkt,
                exportpaketPruefung);
        UebernehmeFeldtestBetaPraxisstart(praxisstart);

        FunkbrueckeBetaPraxisstartProtokoll praxisstartProtokoll =
            ErzeugeFeldtestBetaPraxisstartProtokoll(praxisstart);
        UebernehmeFeldtestBetaPraxisstartProtokoll(praxisstartProtokoll);

        FunkbrueckeBetaEchterVersuchVorbereitung echterVersuchVorbereitung =
            FunkbrueckeFeldtestBeta.ErzeugeEchterVersuchVorbereitung(
                praxisstartProtokoll,
                naechsterFunkarbeitspunkt,
                funkdatenPruefung,
                exportpaketPruefung);
        UebernehmeFeldtestBetaEchterVersuch(echterVersuchVorbereitung);

        // Post-trial evaluation reuses the radio-data and export checks. The field-run follow-up
        // record consumes it again much later.
        FunkbrueckeBetaNachversuchAuswertung nachversuchAuswertung =
            FunkbrueckeFeldtestBeta.ErzeugeNachversuchAuswertung(
                echterVersuchVorbereitung,
                funkdatenPruefung,
                exportpaketPruefung);
        UebernehmeFeldtestBetaNachversuch(nachversuchAuswertung);

        FunkbrueckeBetaVersuchslaufkarte versuchslaufkarte =
            FunkbrueckeFeldtestBeta.ErzeugeVersuchslaufkarte(
                echterVersuchVorbereitung,
                nachversuchAuswertung);
        UebernehmeFeldtestBetaVersuchslaufkarte(versuchslaufkarte);

        // From here each follow-up step is built only from its predecessor. Follow-up records,
        // start order, execution plan, field-run support, field-run capture, post-trial update and
        // return flow form a straight chain.
        FunkbrueckeBetaVersuchslaufkarteFolgebelege versuchslaufkarteFolgebelege =
            FunkbrueckeFeldtestBeta.ErzeugeVersuchslaufkarteFolgebelege(versuchslaufkarte);
        UebernehmeFeldtestBetaVersuchslaufkarteFolgebelege(versuchslaufkarteFolgebelege);

        FunkbrueckeBetaFolgebelegStartreihenfolge folgebelegStartreihenfolge =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegStartreihenfolge(versuchslaufkarteFolgebelege);
        UebernehmeFeldtestBetaFolgebelegStartreihenfolge(folgebelegStartreihenfolge);

        FunkbrueckeBetaFolgebelegDurchfuehrungsplan folgebelegDurchfuehrungsplan =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegDurchfuehrungsplan(folgebelegStartreihenfolge);
        UebernehmeFeldtestBetaFolgebelegDurchfuehrungsplan(folgebelegDurchfuehrungsplan);

        FunkbrueckeBetaFolgebelegFeldlaufBegleitung folgebelegFeldlaufBegleitung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufBegleitung(folgebelegDurchfuehrungsplan);
        UebernehmeFeldtestBetaFolgebelegFeldlaufBegleitung(folgebelegFeldlaufBegleitung);

        FunkbrueckeBetaFolgebelegFeldlaufErfassung folgebelegFeldlaufErfassung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufErfassung(
                folgebelegFeldlaufBegleitung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufErfassung(folgebelegFeldlaufErfassung);

        FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung folgebelegFeldlaufNachversuch =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachversuchAktualisierung(
                folgebelegFeldlaufErfassung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufNachversuch(folgebelegFeldlaufNachversuch);

        FunkbrueckeBetaFolgebelegNachversuchRuecklauf folgebelegNachversuchRuecklauf =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegNachversuchRuecklauf(folgebelegFeldlaufNachversuch);
        UebernehmeFeldtestBetaFolgebelegNachversuchRuecklauf(folgebelegNachversuchRuecklauf);

        // FB2 measurement preparation also takes the operating profile returned by
        // ErmittleFb2Betriebsprofil at this moment, plus a fixed label string. The profile is
        // queried again for the MVP start decision rather than reused.
        FunkbrueckeBetaFolgebelegFb2Messvorbereitung folgebelegFb2Messvorbereitung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Messvorbereitung(
                folgebelegNachversuchRuecklauf,
                ErmittleFb2Betriebsprofil(),
                "FB2-Feldlauf-Messbezug");
        // Each Uebernehme call receives the instance just built, and the next Erzeuge call
        // receives that same instance.
        UebernehmeFeldtestBetaFolgebelegFb2Messvorbereitung(folgebelegFb2Messvorbereitung);

        FunkbrueckeBetaFolgebelegFb2Messruecklauf folgebelegFb2Messruecklauf =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Messruecklauf(folgebelegFb2Messvorbereitung);
        UebernehmeFeldtestBetaFolgebelegFb2Messruecklauf(folgebelegFb2Messruecklauf);

        FunkbrueckeBetaFolgebelegFb2Laborampel folgebelegFb2Laborampel =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Laborampel(
                folgebelegFb2Messruecklauf);
        UebernehmeFeldtestBetaFolgebelegFb2Laborampel(folgebelegFb2Laborampel);

        FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung folgebelegFb2FeldlaufStartpruefung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2FeldlaufStartpruefung(
                folgebelegFb2Laborampel);
        UebernehmeFeldtestBetaFolgebelegFb2FeldlaufStartpruefung(folgebelegFb2FeldlaufStartpruefung);

        // The FB2 coupling joins the final start protocol with the FB2 field-run start check, so
        // it must follow the second decision pass.
        FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung folgebelegFb2StartprotokollKopplung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2StartprotokollKopplung(
                finalesStartprotokoll,
                folgebelegFb2FeldlaufStartpruefung);
        UebernehmeFeldtestBetaFolgebelegFb2StartprotokollKopplung(folgebelegFb2StartprotokollKopplung);

        FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung folgebelegFb2MvpStartentscheidung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpStartentscheidung(
                folgebelegFb2StartprotokollKopplung,
                ErmittleFb2Betriebsprofil());
        UebernehmeFeldtestBetaFolgebelegFb2MvpStartentscheidung(folgebelegFb2MvpStartentscheidung);

        // The audio PTT check is a branch point. The output-path branch leads to test-audio
        // preparation, and the loopback branch below starts again from this same check.
        FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung folgebelegFb2MvpAudioPttPruefung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioPttPruefung(
                folgebelegFb2MvpStartentscheidung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpAudioPttPruefung(folgebelegFb2MvpAudioPttPruefung);

        FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad folgebelegFb2MvpAudioAusgabepfad =
            ErzeugeFeldtestBetaFolgebelegFb2MvpAudioAusgabepfad(
                folgebelegFb2MvpAudioPttPruefung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpAudioAusgabepfad(folgebelegFb2MvpAudioAusgabepfad);

        FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung folgebelegFb2MvpTestaudioVorbereitung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpTestaudioVorbereitung(
                folgebelegFb2MvpAudioAusgabepfad);
        UebernehmeFeldtestBetaFolgebelegFb2MvpTestaudioVorbereitung(folgebelegFb2MvpTestaudioVorbereitung);

        // Loopback is derived from the PTT check, not from test-audio preparation. It continues
        // through the sample buffer and RX lab event to the artefact record.
        FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback folgebelegFb2MvpAudioLoopback =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioLoopback(
                folgebelegFb2MvpAudioPttPruefung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpAudioLoopback(folgebelegFb2MvpAudioLoopback);

        FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer folgebelegFb2MvpSamplepuffer =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpSamplepuffer(
                folgebelegFb2MvpAudioLoopback);
        UebernehmeFeldtestBetaFolgebelegFb2MvpSamplepuffer(folgebelegFb2MvpSamplepuffer);

        FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis folgebelegFb2MvpRxLaborereignis =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpRxLaborereignis(
                folgebelegFb2MvpSamplepuffer);
        UebernehmeFeldtestBetaFolgebelegFb2MvpRxLaborereignis(folgebelegFb2MvpRxLaborereignis);

        FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg folgebelegFb2MvpArtefaktbeleg =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpArtefaktbeleg(
                folgebelegFb2MvpRxLaborereignis);
        UebernehmeFeldtestBetaFolgebelegFb2MvpArtefaktbeleg(folgebelegFb2MvpArtefaktbeleg);
        // Called right after the artefact record is published, with the same object.
        SpeichereFeldtestBetaFolgebelegFb2MvpArtefaktWennMoeglich(folgebelegFb2MvpArtefaktbeleg);

        // Test-run guidance returns to the test-audio branch. The runnability plan builds on it,
        // and the single-test release takes both that plan and the test-audio preparation
        // directly.
        FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung folgebelegFb2MvpTestlaufFuehrung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufFuehrung(
                folgebelegFb2MvpTestaudioVorbereitung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpTestlaufFuehrung(folgebelegFb2MvpTestlaufFuehrung);

        FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan folgebelegFb2MvpLauffaehigkeitsplan =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLauffaehigkeitsplan(
                folgebelegFb2MvpTestlaufFuehrung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplan(folgebelegFb2MvpLauffaehigkeitsplan);

        FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe folgebelegFb2MvpEinzeltestFreigabe =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpEinzeltestFreigabe(
                folgebelegFb2MvpLauffaehigkeitsplan,
                folgebelegFb2MvpTestaudioVorbereitung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpEinzeltestFreigabe(folgebelegFb2MvpEinzeltestFreigabe);

        FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung folgebelegFb2MvpAudioTestausgabeVorbereitung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioTestausgabeVorbereitung(
                folgebelegFb2MvpEinzeltestFreigabe);
        UebernehmeFeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung(
            folgebelegFb2MvpAudioTestausgabeVorbereitung);

        // From the local audio output onward, each step takes only its predecessor. The chain runs
        // through device loopback, RX detection, runnability light, diagnosis, audio input,
        // capture-RX coupling, loopback artefact, guided run, device check and proximity
        // preparation.
        FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe folgebelegFb2MvpLokaleAudioausgabe =
            ErzeugeFeldtestBetaFolgebelegFb2MvpLokaleAudioausgabe(
                folgebelegFb2MvpAudioTestausgabeVorbereitung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpLokaleAudioausgabe(folgebelegFb2MvpLokaleAudioausgabe);

        FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung folgebelegFb2MvpGeraeteLoopbackErfassung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassung(folgebelegFb2MvpLokaleAudioausgabe);
        UebernehmeFeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassung(folgebelegFb2MvpGeraeteLoopbackErfassung);

        FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback folgebelegFb2MvpRxErkennungLoopback =
            ErzeugeFeldtestBetaFolgebelegFb2MvpRxErkennungLoopback(folgebelegFb2MvpGeraeteLoopbackErfassung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpRxErkennungLoopback(folgebelegFb2MvpRxErkennungLoopback);

        FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel folgebelegFb2MvpLauffaehigkeitsampel =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLauffaehigkeitsampel(
                folgebelegFb2MvpRxErkennungLoopback);
        // In this stretch only the runnability light is built by FunkbrueckeFeldtestBeta; the
        // neighbouring steps use instance helpers.
        UebernehmeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampel(folgebelegFb2MvpLauffaehigkeitsampel);

        FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose folgebelegFb2MvpTestlaufDiagnose =
            ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufDiagnose(folgebelegFb2MvpLauffaehigkeitsampel);
        UebernehmeFeldtestBetaFolgebelegFb2MvpTestlaufDiagnose(folgebelegFb2MvpTestlaufDiagnose);

        FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung folgebelegFb2MvpAudioeingangErfassung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpAudioeingangErfassung(folgebelegFb2MvpTestlaufDiagnose);
        UebernehmeFeldtestBetaFolgebelegFb2MvpAudioeingangErfassung(folgebelegFb2MvpAudioeingangErfassung);

        FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung folgebelegFb2MvpCaptureRxKopplung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureRxKopplung(folgebelegFb2MvpAudioeingangErfassung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureRxKopplung(folgebelegFb2MvpCaptureRxKopplung);

        FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt folgebelegFb2MvpLoopbackArtefakt =
            ErzeugeFeldtestBetaFolgebelegFb2MvpLoopbackArtefakt(folgebelegFb2MvpCaptureRxKopplung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpLoopbackArtefakt(folgebelegFb2MvpLoopbackArtefakt);

        FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf folgebelegFb2MvpGefuehrterTestlauf =
            ErzeugeFeldtestBetaFolgebelegFb2MvpGefuehrterTestlauf(folgebelegFb2MvpLoopbackArtefakt);
        UebernehmeFeldtestBetaFolgebelegFb2MvpGefuehrterTestlauf(folgebelegFb2MvpGefuehrterTestlauf);

        FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung folgebelegFb2MvpGeraetepruefungVorbereitung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitung(folgebelegFb2MvpGefuehrterTestlauf);
        UebernehmeFeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitung(
            folgebelegFb2MvpGeraetepruefungVorbereitung);

        FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung folgebelegFb2MvpFunknaeheVorbereitung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitung(
                folgebelegFb2MvpGeraetepruefungVorbereitung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitung(folgebelegFb2MvpFunknaeheVorbereitung);

        // The capture measurement run leads to WAV storage and RX evaluation. The WAV storage
        // result is reused by both the target/actual comparison and the device dry run.
        FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf folgebelegFb2MvpCaptureMesslauf =
            ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureMesslauf(folgebelegFb2MvpFunknaeheVorbereitung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureMesslauf(folgebelegFb2MvpCaptureMesslauf);

        FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung folgebelegFb2MvpCaptureWavSpeicherung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung(
                folgebelegFb2MvpCaptureMesslauf);
        UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung(
            folgebelegFb2MvpCaptureWavSpeicherung);

        FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung folgebelegFb2MvpCaptureWavRxAuswertung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertung(
                folgebelegFb2MvpCaptureWavSpeicherung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertung(
            folgebelegFb2MvpCaptureWavRxAuswertung);

        // The target/actual comparison needs both the stored WAV result and its RX evaluation, so
        // it must come after both.
        FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich folgebelegFb2MvpCaptureSollIstVergleich =
            ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleich(
                folgebelegFb2MvpCaptureWavSpeicherung,
                folgebelegFb2MvpCaptureWavRxAuswertung);
        UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleich(
            folgebelegFb2MvpCaptureSollIstVergleich);

        // The device check follows the target/actual comparison and is itself an input to the dry
        // run.
        FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck folgebelegFb2MvpFt991aGeraetecheck =
            ErzeugeFeldtestBetaFolgebelegFb2MvpFt991aGeraetecheck(
                folgebelegFb2MvpCaptureSollIstVergleich);
        UebernehmeFeldtestBetaFolgebelegFb2MvpFt991aGeraetecheck(folgebelegFb2MvpFt991aGeraetecheck);

        // The dry run joins the device check with the three capture results, so all four must
        // already exist.
        FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf folgebelegFb2MvpGeraeteTrockenlauf =
            ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteTrockenlauf(
                folgebelegFb2MvpFt991aGeraetecheck,
                folgebelegFb2MvpCaptureWavSpeicherung,
                folgebelegFb2MvpCaptureWavRxAuswertung,
                folgebelegFb2MvpCaptureSollIstVergleich);
        UebernehmeFeldtestBetaFolgebelegFb2MvpGeraeteTrockenlauf(folgebelegFb2MvpGeraeteTrockenlauf);

        // The radio-proximity decision is the last step of the FB2 chain.
        FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung folgebelegFb2MvpFunknaeheEntscheidung =
            ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidung(
                folgebelegFb2MvpGeraeteTrockenlauf);
        UebernehmeFeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidung(folgebelegFb2MvpFunknaeheEntscheidung);
        // These refreshes take no arguments and run only after every FB2 result above has been
        // published.
        AktualisiereFb2MvpCaptureBedienungStatus();
        AktualisiereFb2MvpCaptureWavAufnahmen();
        AktualisiereFb2MvpCaptureWavRxDiagnose();
        AktualisiereFb2MvpFt991aTrockenlaufAssistent();
        AktualisiereFb2MvpFunknaeheCheckliste();
        AktualisiereFb2MvpTrockenlaufProtokollHistorie();
        AktualisiereFb2MvpLokalenAudiotest();
        AktualisiereFb2MvpAudioSollIst();
        AktualisiereFb2MvpFunknaeheVorpruefung();
        AktualisiereFb2MvpFunknaeheTrockenlauf();
        AktualisiereFb2MvpBeaufsichtigterFunknaeheTestPlan();
        AktualisiereFb2MvpZweiStationenTestvorbereitung();
        AktualisiereFb2MvpZweiStationenEinzelschrittTestauftrag();
        AktualisiereFb2MvpQsoAssistent();

        // The checklist plan links three separately built results: the final start protocol, the
        // field-run capture from the follow-up chain and the FB2 start-protocol coupling.
        FunkbrueckeBetaFolgebelegFeldlaufAbhakplan folgebelegFeldlaufAbhakplan =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbhakplan(
                finalesStartprotokoll,
                folgebelegFeldlaufErfassung,
                folgebelegFb2StartprotokollKopplung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufAbhakplan(folgebelegFeldlaufAbhakplan);

        // Evidence preparation adds the next work point and the multi-station test cases from
        // FunkbrueckeFeldtestKurzstart. The comparison below checks it against
        // ErzeugeMehrstationsBewertungen, which is called once more there.
        FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung folgebelegFeldlaufNachweisVorbereitung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachweisVorbereitung(
                folgebelegFeldlaufAbhakplan,
                naechsterFunkarbeitspunkt,
                FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle());
        UebernehmeFeldtestBetaFolgebelegFeldlaufNachweisVorbereitung(
            folgebelegFeldlaufNachweisVorbereitung);

        FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich folgebelegFeldlaufNachweisAbgleich =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachweisAbgleich(
                folgebelegFeldlaufNachweisVorbereitung,
                ErzeugeMehrstationsBewertungen());
        UebernehmeFeldtestBetaFolgebelegFeldlaufNachweisAbgleich(folgebelegFeldlaufNachweisAbgleich);

        // The start order combines the checklist plan, evidence preparation, comparison and work
        // point. It is the root of the listening-window, send, closing-decision, practice and
        // live-form steps below.
        FunkbrueckeBetaFolgebelegFeldlaufStartauftrag folgebelegFeldlaufStartauftrag =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufStartauftrag(
                folgebelegFeldlaufAbhakplan,
                folgebelegFeldlaufNachweisVorbereitung,
                folgebelegFeldlaufNachweisAbgleich,
                naechsterFunkarbeitspunkt);
        UebernehmeFeldtestBetaFolgebelegFeldlaufStartauftrag(folgebelegFeldlaufStartauftrag);

        // The listening-window record reads ErzeugeFb1HorchfensterStartfreigabeStatus and the
        // Fb1HorchfensterStatus property as they are at this moment, so it reflects that state
        // only as of this refresh.
        FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg folgebelegFeldlaufHorchfensterbeleg =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufHorchfensterbeleg(
                folgebelegFeldlaufStartauftrag,
                ErzeugeFb1HorchfensterStartfreigabeStatus(),
                Fb1HorchfensterStatus);
        UebernehmeFeldtestBetaFolgebelegFeldlaufHorchfensterbeleg(folgebelegFeldlaufHorchfensterbeleg);

        // The send record likewise captures LetzterPaketRahmen and SendemotorStatus at the time of
        // the call, together with the start order and the listening-window record.
        FunkbrueckeBetaFolgebelegFeldlaufSendebeleg folgebelegFeldlaufSendebeleg =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufSendebeleg(
                folgebelegFeldlaufStartauftrag,
                folgebelegFeldlaufHorchfensterbeleg,
                LetzterPaketRahmen,
                SendemotorStatus);
        UebernehmeFeldtestBetaFolgebelegFeldlaufSendebeleg(folgebelegFeldlaufSendebeleg);

        // The follow-up record brings in the post-trial evaluation computed earlier, besides the
        // send record and the evidence comparison.
        FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg folgebelegFeldlaufNachlaufbeleg =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachlaufbeleg(
                folgebelegFeldlaufSendebeleg,
                folgebelegFeldlaufNachweisAbgleich,
                nachversuchAuswertung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufNachlaufbeleg(folgebelegFeldlaufNachlaufbeleg);

        // The closing decision needs all four field-run records. The rework after it also uses the
        // evidence comparison and the radio-data check, and the closing protocol combines decision
        // and rework.
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung folgebelegFeldlaufAbschlussentscheidung =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussentscheidung(
                folgebelegFeldlaufStartauftrag,
                folgebelegFeldlaufHorchfensterbeleg,
                folgebelegFeldlaufSendebeleg,
                folgebelegFeldlaufNachlaufbeleg);
        UebernehmeFeldtestBetaFolgebelegFeldlaufAbschlussentscheidung(
            folgebelegFeldlaufAbschlussentscheidung);

        FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit folgebelegFeldlaufAbschlussNacharbeit =
            FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussNacharbeit(
                folgebelegFeldlaufAbschlussentscheidung,
                folgebelegFeldlaufNachweisAbgleich,
                funkdatenPruefung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit(
            folgebelegFeldlaufAbschlussNacharbeit);

        FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll folgebelegFeldlaufAbschlussprotokoll =
            ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussprotokoll(
                folgebelegFeldlaufAbschlussentscheidung,
                folgebelegFeldlaufAbschlussNacharbeit);
        UebernehmeFeldtestBetaFolgebelegFeldlaufAbschlussprotokoll(
            folgebelegFeldlaufAbschlussprotokoll);

        // The practice protocol gathers all seven field-run results. The live form reuses four of
        // them plus that protocol.
        FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll folgebelegFeldlaufPraxisprotokoll =
            ErzeugeFeldtestBetaFolgebelegFeldlaufPraxisprotokoll(
                folgebelegFeldlaufStartauftrag,
                folgebelegFeldlaufHorchfensterbeleg,
                folgebelegFeldlaufSendebeleg,
                folgebelegFeldlaufNachlaufbeleg,
                folgebelegFeldlaufAbschlussentscheidung,
                folgebelegFeldlaufAbschlussNacharbeit,
                folgebelegFeldlaufAbschlussprotokoll);
        UebernehmeFeldtestBetaFolgebelegFeldlaufPraxisprotokoll(folgebelegFeldlaufPraxisprotokoll);

        FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske folgebelegFeldlaufLiveBedienmaske =
            ErzeugeFeldtestBetaFolgebelegFeldlaufLiveBedienmaske(
                folgebelegFeldlaufStartauftrag,
                folgebelegFeldlaufHorchfensterbeleg,
                folgebelegFeldlaufSendebeleg,
                folgebelegFeldlaufNachlaufbeleg,
                folgebelegFeldlaufPraxisprotokoll);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveBedienmaske(folgebelegFeldlaufLiveBedienmaske);

        // The live capture sheet also needs the follow-up record. From here each live step derives
        // from its predecessor, except the closing comparison, which takes both the takeover and
        // the storage check.
        FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen folgebelegFeldlaufLiveErfassungsbogen =
            ErzeugeFeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen(
                folgebelegFeldlaufLiveBedienmaske,
                folgebelegFeldlaufNachlaufbeleg);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen(folgebelegFeldlaufLiveErfassungsbogen);

        FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung folgebelegFeldlaufLiveRueckfuehrung =
            ErzeugeFeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung(folgebelegFeldlaufLiveErfassungsbogen);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung(folgebelegFeldlaufLiveRueckfuehrung);

        // The live takeover feeds both the storage check and the closing comparison.
        FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme folgebelegFeldlaufLiveUebernahme =
            ErzeugeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(folgebelegFeldlaufLiveRueckfuehrung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(folgebelegFeldlaufLiveUebernahme);

        FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung folgebelegFeldlaufLiveSpeicherpruefung =
            ErzeugeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(
                folgebelegFeldlaufLiveUebernahme);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(
            folgebelegFeldlaufLiveSpeicherpruefung);

        FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich folgebelegFeldlaufLiveAbschlussabgleich =
            ErzeugeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(
                folgebelegFeldlaufLiveUebernahme,
                folgebelegFeldlaufLiveSpeicherpruefung);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(
            folgebelegFeldlaufLiveAbschlussabgleich);

        // The post-trial order is derived from the closing comparison alone.
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag folgebelegFeldlaufLiveNachversuchauftrag =
            ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(
                folgebelegFeldlaufLiveAbschlussabgleich);
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(
            folgebelegFeldlaufLiveNachversuchauftrag);

        // The checklist and the re-check are not passed to any Uebernehme method here. The
        // re-check is used only as an input to the start package.
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste folgebelegFeldlaufLiveNachversuchAbhakliste =
            ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste(
                folgebelegFeldlaufLiveNachversuchauftrag);

        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung
            folgebelegFeldlaufLiveNachversuchAbschlussnachpruefung =
                ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(
                    folgebelegFeldlaufLiveNachversuchAbhakliste);

        // The start package merges practical start, real-trial preparation and run card from the
        // earlier trial chain with the live re-check and the export check.
        FunkbrueckeBetaFeldversuchStartlaufPaket feldversuchStartlaufPaket =
            FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufPaket(
                praxisstart,
                echterVersuchVorbereitung,
                versuchslaufkarte,
                folgebelegFeldlaufLiveNachversuchAbschlussnachpruefung,
                exportpaketPruefung);
        UebernehmeFeldtestBetaFeldversuchStartlaufPaket(feldversuchStartlaufPaket);

        // From the checklist on, each start-run step is created from its predecessor and published
        // immediately. A step inserted into this chain must pass its result to the next Erzeuge
        // call.
        FunkbrueckeBetaFeldversuchStartlaufCheckliste feldversuchStartlaufCheckliste =
            FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufCheckliste(
                feldversuchStartlaufPaket);
        UebernehmeFeldtestBetaFeldversuchStartlaufCheckliste(feldversuchStartlaufCheckliste);

        FunkbrueckeBetaFeldversuchStartlaufProtokoll feldversuchStartlaufProtokoll =
            ErzeugeFeldtestBetaFeldversuchStartlaufProtokoll(feldversuchStartlaufCheckliste);
        UebernehmeFeldtestBetaFeldversuchStartlaufProtokoll(feldversuchStartlaufProtokoll);

        FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich feldversuchStartlaufNachweisabgleich =
            ErzeugeFeldtestBetaFeldversuchStartlaufNachweisabgleich(
                feldversuchStartlaufProtokoll);
        UebernehmeFeldtestBetaFeldversuchStartlaufNachweisabgleich(
            feldversuchStartlaufNachweisabgleich);

        FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag feldversuchStartlaufAbgabeauftrag =
            ErzeugeFeldtestBetaFeldversuchStartlaufAbgabeauftrag(
                feldversuchStartlaufNachweisabgleich);
        UebernehmeFeldtestBetaFeldversuchStartlaufAbgabeauftrag
            (feldversuchStartlaufAbgabeauftrag);

        FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag feldversuchStartlaufRueckmeldeauftrag =
            ErzeugeFeldtestBetaFeldversuchStartlaufRueckmeldeauftrag(
                feldversuchStartlaufAbgabeauftrag);
        UebernehmeFeldtestBetaFeldversuchStartlaufRueckmeldeauftrag(
            feldversuchStartlaufRueckmeldeauftrag);

        FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen feldversuchStartlaufErfassungsbogen =
            ErzeugeFeldtestBetaFeldversuchStartlaufErfassungsbogen(
                feldversuchStartlaufRueckmeldeauftrag);
        UebernehmeFeldtestBetaFeldversuchStartlaufErfassungsbogen(
            feldversuchStartlaufErfassungsbogen);

        FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung feldversuchStartlaufErfassungspruefung =
            ErzeugeFeldtestBetaFeldversuchStartlaufErfassungspruefung(
                feldversuchStartlaufErfassungsbogen);
        UebernehmeFeldtestBetaFeldversuchStartlaufErfassungspruefung(
            feldversuchStartlaufErfassungspruefung);

        // Takeover help, takeover check, takeover order and acknowledgement follow strictly one
        // after another. The acknowledgement leads to the follow release.
        FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe feldversuchStartlaufUebernahmehilfe =
            ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmehilfe(
                feldversuchStartlaufErfassungspruefung);
        UebernehmeFeldtestBetaFeldversuchStartlaufUebernahmehilfe(
            feldversuchStartlaufUebernahmehilfe);

        FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefung feldversuchStartlaufUebernahmepruefung =
            ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmepruefung(
                feldversuchStartlaufUebernahmehilfe);
        UebernehmeFeldtestBetaFeldversuchStartlaufUebernahmepruefung(
            feldversuchStartlaufUebernahmepruefung);

        FunkbrueckeBetaFeldversuchStartlaufUebernahmeauftrag feldversuchStartlaufUebernahmeauftrag =
            ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmeauftrag(
                feldversuchStartlaufUebernahmepruefung);
        UebernehmeFeldtestBetaFeldversuchStartlaufUebernahmeauftrag(
            feldversuchStartlaufUebernahmeauftrag);

        FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldung
            feldversuchStartlaufUebernahmerueckmeldung =
                ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmerueckmeldung(
                    feldversuchStartlaufUebernahmeauftrag);
        UebernehmeFeldtestBetaFeldversuchStartlaufUebernahmerueckmeldung(
            feldversuchStartlaufUebernahmerueckmeldung);

        // The follow release links to the follow run: its result is the only input to the
        // follow-run start order.
        FunkbrueckeBetaFeldversuchStartlaufFolgefreigabe
            feldversuchStartlaufFolgefreigabe =
                ErzeugeFeldtestBetaFeldversuchStartlaufFolgefreigabe(
                    feldversuchStartlaufUebernahmerueckmeldung);
        UebernehmeFeldtestBetaFeldversuchStartlaufFolgefreigabe(
            feldversuchStartlaufFolgefreigabe);

        // The follow run repeats the sequence of start order, listening window, send release, send
        // record, follow-up record and closing decision. Each step is built only from the one
        // before.
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag
            feldversuchStartlaufFolgelaufStartauftrag =
                ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufStartauftrag(
                    feldversuchStartlaufFolgefreigabe);
        UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufStartauftrag(
            feldversuchStartlaufFolgelaufStartauftrag);

        FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg
            feldversuchStartlaufFolgelaufHorchfensterbeleg =
                ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg(
                    feldversuchStartlaufFolgelaufStartauftrag);
        UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg(
            feldversuchStartlaufFolgelaufHorchfensterbeleg);

        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe
            feldversuchStartlaufFolgelaufSendefreigabe =
                ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabe(
                    feldversuchStartlaufFolgelaufHorchfensterbeleg);
        UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabe(
            feldversuchStartlaufFolgelaufSendefreigabe);

        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg
            feldversuchStartlaufFolgelaufSendebeleg =
                ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendebeleg(
                    feldversuchStartlaufFolgelaufSendefreigabe);
        UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufSendebeleg(
            feldversuchStartlaufFolgelaufSendebeleg);

        FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg
            feldversuchStartlaufFolgelaufNachlaufbeleg =
                ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbeleg(
                    feldversuchStartlaufFolgelaufSendebeleg);
        UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbeleg(
            feldversuchStartlaufFolgelaufNachlaufbeleg);

        FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung
            feldversuchStartlaufFolgelaufAbschlussentscheidung =
                ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung(
                    feldversuchStartlaufFolgelaufNachlaufbeleg);
        UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung(
            feldversuchStartlaufFolgelaufAbschlussentscheidung);

        // Last step of the pass. Its result is only published; nothing in this method consumes it
        // further.
        var feldversuchStartlaufFolgelaufAbschlussnacharbeit =
            ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit(
                feldversuchStartlaufFolgelaufAbschlussentscheidung);

        UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit(
            feldversuchStartlaufFolgelaufAbschlussnacharbeit);
    }
}
