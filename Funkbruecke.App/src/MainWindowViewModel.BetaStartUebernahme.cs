/*
 * Copies the results of the field-test beta evaluations from the Funkbruecke.Core.Kern types into
 * the view model's row collections and status strings. Each Uebernehme method takes one result
 * object and empties its matching collection. It then wraps every point or step in a row object
 * and builds one status line from the result's Status, Kurzfassung, flags, counts and
 * NaechsteAktion. Most methods stand alone. UebernehmeFeldtestBetaStartentscheidung also derives
 * and applies the release situation, and AktualisiereFeldtestBetaFeldversuchsAblauf falls back to
 * the last stored parts before it builds and applies the field-trial sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Replaces the cross-check rows with the points of the given result and rebuilds its status
    /// line, so nothing from an earlier result survives a call.
    /// </summary>
    private void UebernehmeFeldtestBetaStartmappenGegenpruefung(FunkbrueckeBetaStartmappenGegenpruefung startmappenGegenpruefung)
    {
        // Clearing first keeps the collection an exact mirror of the current result; without it,
        // rows from every previous call would pile up. A result with no points leaves the
        // collection empty, but the status line is still rewritten.
        FeldtestBetaStartmappenGegenpruefpunkte.Clear();
        foreach (var pruefpunkt in startmappenGegenpruefung.Pruefpunkte)
        {
            FeldtestBetaStartmappenGegenpruefpunkte.Add(new FeldtestBetaStartmappenGegenpruefungZeile(pruefpunkt));
        }

        // The status line joins Status, Kurzfassung, the verdict on FeldversuchBelegbar and the
        // next step. A false flag yields "noch nicht belegbar", so the open state is stated rather
        // than the sentence being dropped.
        FeldtestBetaStartmappenGegenpruefungStatus =
            $"{startmappenGegenpruefung.Status}: {startmappenGegenpruefung.Kurzfassung} " +
            $"Feldversuch {(startmappenGegenpruefung.FeldversuchBelegbar ? "belegbar" : "noch nicht belegbar")}. " +
            $"Nächster Schritt: {startmappenGegenpruefung.NaechsteAktion}";
    }

    /// <summary>
    /// Mirrors the technical start release in three places: rows for its check points, a status
    /// line, and a separate line that holds the last block reported by the result.
    /// </summary>
    private void UebernehmeFeldtestBetaTechnischeStartfreigabe(FunkbrueckeBetaTechnischeStartfreigabe technischeStartfreigabe)
    {
        FeldtestBetaTechnischeStartfreigabePruefpunkte.Clear();
        foreach (var pruefpunkt in technischeStartfreigabe.Pruefpunkte)
        {
            FeldtestBetaTechnischeStartfreigabePruefpunkte.Add(new FeldtestBetaTechnischeStartfreigabeZeile(pruefpunkt));
        }

        // DarfSenden only decides whether TX is shown as "technisch freigegeben" or "technisch
        // gesperrt". The flag is rendered here and nothing in this method acts on it.
        FeldtestBetaTechnischeStartfreigabeStatus =
            $"{technischeStartfreigabe.Status}: {technischeStartfreigabe.Kurzfassung} " +
            $"TX {(technischeStartfreigabe.DarfSenden ? "technisch freigegeben" : "technisch gesperrt")}. " +
            $"Nächster Schritt: {technischeStartfreigabe.NaechsteAktion}";

        // LetzteSperre is kept in its own property behind a fixed label instead of being appended
        // to the status line above.
        FeldtestBetaTechnischeStartfreigabeLetzteSperre = "Letzte technische Sperre: " + technischeStartfreigabe.LetzteSperre;
    }

    /// <summary>
    /// Mirrors the technology pre-start dry run: one row per step, then a status line that also
    /// names the first block the dry run reported.
    /// </summary>
    private void UebernehmeFeldtestBetaTechnikVorstartProbelauf(FunkbrueckeBetaTechnikVorstartProbelauf probelauf)
    {
        FeldtestBetaTechnikVorstartProbelaufSchritte.Clear();
        foreach (var schritt in probelauf.Schritte)
        {
            FeldtestBetaTechnikVorstartProbelaufSchritte.Add(new FeldtestBetaTechnikVorstartProbelaufZeile(schritt));
        }

        // When TrockenlaufOhneAussendung is true the line prints "ohne Aussendung". When it is
        // false the line prints "prüfen", which asks for a check instead of stating a transmission
        // state.
        FeldtestBetaTechnikVorstartProbelaufStatus =
            $"{probelauf.Status}: {probelauf.Kurzfassung} " +
            $"Trockenlauf {(probelauf.TrockenlaufOhneAussendung ? "ohne Aussendung" : "prüfen")}. " +
            $"Erste Sperre: {probelauf.ErsteSperre} " +
            $"Nächster Schritt: {probelauf.NaechsteAktion}";
    }

    /// <summary>
    /// Besides setting its own rows and status, this method derives the release situation from the
    /// same decision and applies it, so one call keeps both areas in step.
    /// </summary>
    private void UebernehmeFeldtestBetaStartentscheidung(FunkbrueckeBetaStartentscheidung startentscheidung)
    {
        FeldtestBetaStartentscheidungsPunkte.Clear();
        foreach (var pruefpunkt in startentscheidung.Pruefpunkte)
        {
            FeldtestBetaStartentscheidungsPunkte.Add(new FeldtestBetaStartentscheidungZeile(pruefpunkt));
        }

        FeldtestBetaStartentscheidungStatus =
            $"{startentscheidung.Status}: {startentscheidung.Kurzfassung} " +
            $"{startentscheidung.Entscheidung} Nächster Schritt: {startentscheidung.NaechsteAktion}";
        // This runs after the status assignment, so the release-chain fields match the decision
        // that was just shown. A later separate call to UebernehmeFeldtestBetaFreigabeLage with
        // another situation would overwrite them.
        UebernehmeFeldtestBetaFreigabeLage(FunkbrueckeFeldtestBeta.ErzeugeFeldversuchsFreigabeLage(startentscheidung));
    }

    /// <summary>
    /// Sets only text properties and has no row collection to clear. The three release-chain lines
    /// get fixed labels so that each one reads on its own.
    /// </summary>
    private void UebernehmeFeldtestBetaFreigabeLage(FunkbrueckeBetaFeldversuchsFreigabeLage freigabeLage)
    {
        FeldtestBetaFreigabeKetteStatus = $"{freigabeLage.Status}: {freigabeLage.Kurzfassung}";
        FeldtestBetaFreigabeKetteNaechsterHandgriff = "Nächster Handgriff: " + freigabeLage.NaechsterHandgriff;
        FeldtestBetaFreigabeKetteBenoetigterNachweis = "Benötigter Nachweis: " + freigabeLage.BenoetigterNachweis;

        // Der Freigabetext ist als aktuelle gemeinsame Lage vorbereitet. Er wird
        // hier nur wiedergegeben, nicht durch die Oberfläche neu freigegeben.
        FeldtestBetaEchterMehrstationsversuchStatus = freigabeLage.Freigabetext;
    }

    /// <summary>
    /// Takes a plain list of steps rather than a summary object, so the status line has to be
    /// computed from the steps themselves.
    /// </summary>
    private void UebernehmeFeldtestMehrstationsTestmodus(
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus)
    {
        FeldtestMehrstationsTestmodusSchritte.Clear();
        foreach (var schritt in testmodus)
        {
            FeldtestMehrstationsTestmodusSchritte.Add(new FeldtestMehrstationsTestmodusZeile(schritt));
        }

        // FormatiereBetaListenStatus receives a title and the Status of each step in list order.
        // The list is enumerated twice: once for the rows and once here for the statuses.
        FeldtestMehrstationsTestmodusStatus = FormatiereBetaListenStatus(
            "Mehrstations-Testmodus",
            testmodus.Select(schritt => schritt.Status));
    }

    /// <summary>
    /// Every argument is optional. A caller can pass only the part that changed, and the other
    /// parts come from the last stored values. The ??= assignments change only the local
    /// parameters, not the stored fields.
    /// </summary>
    private void AktualisiereFeldtestBetaFeldversuchsAblauf(
        FunkbrueckeBetaFeldversuchsStartfreigabe? startfreigabe = null,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt>? testmodus = null,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt? arbeitspunkt = null)
    {
        // Die zuletzt erzeugten gekoppelten Einzelteile bleiben erhalten.
        startfreigabe ??= _letzteFeldtestBetaFeldversuchsStartfreigabe;
        // Testmodus falls back like the other two parts, but the guard below does not require it,
        // so it can still be null when it is passed on.
        testmodus ??= _letzterFeldtestBetaGekoppelterTestmodus;
        arbeitspunkt ??= _letzterFeldtestBetaNaechsterFunkarbeitspunkt;

        // Without a start release or a work point, no sequence is built. The rows are cleared so
        // that steps from an earlier sequence do not appear next to the not-yet-computed message.
        if (startfreigabe is null || arbeitspunkt is null)
        {
            FeldtestBetaFeldversuchsAblaufSchritte.Clear();
            FeldtestBetaFeldversuchsAblaufStatus =
                "Feldversuchs-Ablauf: Startfreigabe, Testmodus und Funkarbeitspunkt wurden noch nicht " +
                "vollständig berechnet.";
            return;
        }

        // The sequence is built from the three resolved parts and applied in one step, so the rows
        // and the status line come from the same sequence.
        var ablauf = ErzeugeFeldtestBetaFeldversuchsAblauf(startfreigabe, testmodus, arbeitspunkt);
        UebernehmeFeldtestBetaFeldversuchsAblauf(ablauf);
    }

    /// <summary>
    /// Mirrors a finished field-trial sequence. Its status line embeds the pre-start dry-run text
    /// and shows whether results may be taken over.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchsAblauf(
        FunkbrueckeBetaFeldversuchsAblauf ablauf)
    {
        FeldtestBetaFeldversuchsAblaufSchritte.Clear();
        foreach (var schritt in ablauf.Schritte)
        {
            FeldtestBetaFeldversuchsAblaufSchritte.Add(new FeldtestBetaFeldversuchsAblaufZeile(schritt));
        }

        FeldtestBetaFeldversuchsAblaufStatus =
            $"{ablauf.Status}: {ablauf.Kurzfassung} " +
            $"Vorstart: {ablauf.TechnikVorstartProbelauf} " +
            $"Ergebnisübernahme {(ablauf.ErgebnisuebernahmeFreigegeben ? "freigegeben" : "noch nicht freigegeben")}. " +
            $"Nächster Schritt: {ablauf.NaechsteAktion}";
    }

    /// <summary>
    /// Mirrors the V090 start candidate: rows for its check points, a status line with the
    /// StartkandidatBereit verdict, and the decision text in its own property.
    /// </summary>
    private void UebernehmeFeldtestBetaV090Startkandidat(FunkbrueckeBetaV090Startkandidat kandidat)
    {
        FeldtestBetaV090StartkandidatPruefpunkte.Clear();
        foreach (var pruefpunkt in kandidat.Pruefpunkte)
        {
            FeldtestBetaV090StartkandidatPruefpunkte.Add(new FeldtestBetaV090StartkandidatZeile(pruefpunkt));
        }

        FeldtestBetaV090StartkandidatStatus =
            $"{kandidat.Status}: {kandidat.Kurzfassung} " +
            $"Kandidat {(kandidat.StartkandidatBereit ? "freigegeben" : "noch nicht freigegeben")}. " +
            $"Nächster Schritt: {kandidat.NaechsteAktion}";
        FeldtestBetaV090StartkandidatEntscheidung = kandidat.Entscheidung;
    }

    /// <summary>
    /// The status line joins two independent verdicts with a comma: hardware readiness, and whether
    /// the multi-station trial may start. Both are printed even when one is true and the other is
    /// false.
    /// </summary>
    private void UebernehmeFeldtestBetaPraxisstart(FunkbrueckeBetaPraxisstart praxisstart)
    {
        FeldtestBetaPraxisstartPruefpunkte.Clear();
        foreach (var pruefpunkt in praxisstart.Pruefpunkte)
        {
            FeldtestBetaPraxisstartPruefpunkte.Add(new FeldtestBetaPraxisstartZeile(pruefpunkt));
        }

        FeldtestBetaPraxisstartStatus =
            $"{praxisstart.Status}: {praxisstart.Kurzfassung} " +
            $"Hardware {(praxisstart.EchteHardwareBereit ? "bereit" : "nicht bereit")}, " +
            $"Mehrstationsversuch {(praxisstart.MehrstationsversuchDarfStarten ? "freigegeben" : "gesperrt")}. " +
            $"Nächster Schritt: {praxisstart.NaechsteAktion}";
        FeldtestBetaPraxisstartEntscheidung = praxisstart.Entscheidung;
    }

    /// <summary>
    /// The protocol result has no rows. Only the status line and the single protocol line are set,
    /// and each assignment replaces the earlier text.
    /// </summary>
    private void UebernehmeFeldtestBetaPraxisstartProtokoll(FunkbrueckeBetaPraxisstartProtokoll protokoll)
    {
        FeldtestBetaPraxisstartProtokollStatus =
            $"{protokoll.Status}: {protokoll.Kurzfassung} Protokoll " +
            $"{(protokoll.ProtokollVollstaendig ? "vollständig" : "noch nicht vollständig")}. " +
            $"Nächster Schritt: {protokoll.NaechsteAktion}";
        FeldtestBetaPraxisstartProtokollZeile = protokoll.Protokollzeile;
    }

    /// <summary>
    /// Besides the rows and the status, three texts of the preparation are copied as they stand:
    /// the trial instruction, the rule before TX, and the backup after the trial.
    /// </summary>
    private void UebernehmeFeldtestBetaEchterVersuch(FunkbrueckeBetaEchterVersuchVorbereitung vorbereitung)
    {
        FeldtestBetaEchterVersuchPruefpunkte.Clear();
        foreach (var pruefpunkt in vorbereitung.Pruefpunkte)
        {
            FeldtestBetaEchterVersuchPruefpunkte.Add(new FeldtestBetaEchterVersuchZeile(pruefpunkt));
        }

        FeldtestBetaEchterVersuchStatus =
            $"{vorbereitung.Status}: {vorbereitung.Kurzfassung} " +
            $"Versuch {(vorbereitung.VersuchDarfStarten ? "darf starten" : "noch gesperrt")}. " +
            $"Nächster Schritt: {vorbereitung.NaechsteAktion}";
        FeldtestBetaEchterVersuchAnweisung = vorbereitung.Versuchsanweisung;
        FeldtestBetaEchterVersuchVorTxRegel = vorbereitung.VorTxRegel;
        FeldtestBetaEchterVersuchNachversuchSicherung = vorbereitung.NachversuchSicherung;
    }

    /// <summary>
    /// When VersuchBestanden is false the line shows "noch offen" rather than a failure. The result
    /// and the report line are copied into separate properties.
    /// </summary>
    private void UebernehmeFeldtestBetaNachversuch(FunkbrueckeBetaNachversuchAuswertung auswertung)
    {
        FeldtestBetaNachversuchPruefpunkte.Clear();
        foreach (var pruefpunkt in auswertung.Pruefpunkte)
        {
            FeldtestBetaNachversuchPruefpunkte.Add(new FeldtestBetaNachversuchZeile(pruefpunkt));
        }

        FeldtestBetaNachversuchStatus =
            $"{auswertung.Status}: {auswertung.Kurzfassung} " +
            $"Versuch {(auswertung.VersuchBestanden ? "bestanden" : "noch offen")}. " +
            $"Nächster Schritt: {auswertung.NaechsteAktion}";
        FeldtestBetaNachversuchErgebnis = auswertung.Ergebnis;
        FeldtestBetaNachversuchBerichtzeile = auswertung.Berichtzeile;
    }

    /// <summary>
    /// Two flags are shown side by side: whether the run may begin and whether it is finished. A
    /// run can therefore read "Start frei, Lauf noch offen".
    /// </summary>
    private void UebernehmeFeldtestBetaVersuchslaufkarte(FunkbrueckeBetaVersuchslaufkarte laufkarte)
    {
        FeldtestBetaVersuchslaufkarteSchritte.Clear();
        foreach (var schritt in laufkarte.Schritte)
        {
            FeldtestBetaVersuchslaufkarteSchritte.Add(new FeldtestBetaVersuchslaufkarteZeile(schritt));
        }

        FeldtestBetaVersuchslaufkarteStatus =
            $"{laufkarte.Status}: {laufkarte.Kurzfassung} " +
            $"Start {(laufkarte.LaufDarfBeginnen ? "frei" : "gesperrt")}, " +
            $"Lauf {(laufkarte.LaufAbgeschlossen ? "abgeschlossen" : "noch offen")}. " +
            $"Nächster Schritt: {laufkarte.NaechsteAktion}";
        FeldtestBetaVersuchslaufkarteKopfzeile = laufkarte.Kopfzeile;
    }

    /// <summary>
    /// Counts are interpolated as they stand. For example, Sperren 2, Warnungen 0 and
    /// MehrstationsBelege 3 give "Sperren 2, Warnungen 0, Mehrstationsziele 3." The
    /// MehrstationsBelege count appears under the label Mehrstationsziele.
    /// </summary>
    private void UebernehmeFeldtestBetaVersuchslaufkarteFolgebelege(FunkbrueckeBetaVersuchslaufkarteFolgebelege folgebelege)
    {
        FeldtestBetaVersuchslaufkarteFolgebelege.Clear();
        foreach (var beleg in folgebelege.Belege)
        {
            FeldtestBetaVersuchslaufkarteFolgebelege.Add(new FeldtestBetaVersuchslaufkarteFolgebelegZeile(beleg));
        }

        FeldtestBetaVersuchslaufkarteFolgebelegeStatus =
            $"{folgebelege.Status}: {folgebelege.Kurzfassung} " +
            $"Belege {(folgebelege.AlleBelegeVorhanden ? "vollständig" : "noch offen")}. " +
            $"Sperren {folgebelege.Sperren}, Warnungen {folgebelege.Warnungen}, " +
            $"Mehrstationsziele {folgebelege.MehrstationsBelege}. " +
            $"Nächster Schritt: {folgebelege.NaechsteAktion}";
    }

    /// <summary>
    /// Start order: one row per step, and a status line with the number of send steps and the
    /// number of documentation steps.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegStartreihenfolge(
        FunkbrueckeBetaFolgebelegStartreihenfolge startreihenfolge)
    {
        FeldtestBetaFolgebelegStartreihenfolge.Clear();
        foreach (var schritt in startreihenfolge.Schritte)
        {
            FeldtestBetaFolgebelegStartreihenfolge.Add(new FeldtestBetaFolgebelegStartschrittZeile(schritt));
        }

        FeldtestBetaFolgebelegStartreihenfolgeStatus =
            $"{startreihenfolge.Status}: {startreihenfolge.Kurzfassung} " +
            $"Sendeschritte {startreihenfolge.Sendeschritte}, Dokumentation {startreihenfolge.Dokumentationsschritte}. " +
            $"Nächster Schritt: {startreihenfolge.NaechsteAktion}";
    }

    /// <summary>
    /// HatOffeneSchritte is shown as "ja" or "nein" beside the counts of radio steps and
    /// documentation steps.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegDurchfuehrungsplan(
        FunkbrueckeBetaFolgebelegDurchfuehrungsplan durchfuehrungsplan)
    {
        FeldtestBetaFolgebelegDurchfuehrungsplan.Clear();
        foreach (var schritt in durchfuehrungsplan.Schritte)
        {
            FeldtestBetaFolgebelegDurchfuehrungsplan.Add(new FeldtestBetaFolgebelegDurchfuehrungsschrittZeile(schritt));
        }

        FeldtestBetaFolgebelegDurchfuehrungsplanStatus =
            $"{durchfuehrungsplan.Status}: {durchfuehrungsplan.Kurzfassung} " +
            $"Offene Schritte {(durchfuehrungsplan.HatOffeneSchritte ? "ja" : "nein")}. " +
            $"Funk {durchfuehrungsplan.FunkSchritte}, Dokumentation {durchfuehrungsplan.Dokumentationsschritte}. " +
            $"Nächster Schritt: {durchfuehrungsplan.NaechsteAktion}";
    }

    private void UebernehmeFeldtestBetaFolgebelegFeldlaufBegleitung(
        FunkbrueckeBetaFolgebelegFeldlaufBegleitung feldlauf)
    {
        FeldtestBetaFolgebelegFeldlaufBegleitung.Clear();
        foreach (var pruefpunkt in feldlauf.Pruefpunkte)
        {
            FeldtestBetaFolgebelegFeldlaufBegleitung.Add(new FeldtestBetaFolgebelegFeldlaufPruefpunktZeile(pruefpunkt));
        }

        // AktiverSchritt is shown only when HatAktivenSchritt is true. Otherwise "keiner" is
        // printed and AktiverSchritt is not read.
        FeldtestBetaFolgebelegFeldlaufBegleitungStatus =
            $"{feldlauf.Status}: {feldlauf.Kurzfassung} " +
            $"Aktiver Schritt {(feldlauf.HatAktivenSchritt ? feldlauf.AktiverSchritt : "keiner")}. " +
            $"Start: {feldlauf.StartPruefung} " +
            $"Ergebnis: {feldlauf.Ergebnisuebernahme} " +
            $"Nachversuch: {feldlauf.NachversuchAktualisierung}";
    }

    /// <summary>
    /// Mirrors the field-run capture. With OffenePunkte 4, WartendePunkte 1 and KritischePunkte 0,
    /// the middle of the line reads "Offen 4, wartend 1, kritisch 0."
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufErfassung(
        FunkbrueckeBetaFolgebelegFeldlaufErfassung erfassung)
    {
        FeldtestBetaFolgebelegFeldlaufErfassung.Clear();
        foreach (var erfassungspunkt in erfassung.Erfassungspunkte)
        {
            FeldtestBetaFolgebelegFeldlaufErfassung.Add(
                new FeldtestBetaFolgebelegFeldlaufErfassungspunktZeile(erfassungspunkt));
        }

        FeldtestBetaFolgebelegFeldlaufErfassungStatus =
            $"{erfassung.Status}: {erfassung.Kurzfassung} " +
            $"Offen {erfassung.OffenePunkte}, wartend {erfassung.WartendePunkte}, " +
            $"kritisch {erfassung.KritischePunkte}. " +
            $"Nächste Aktion: {erfassung.NaechsteAktion}";
    }

    /// <summary>
    /// Each back-effect on the follow-up trial becomes a row. The line counts the points that can
    /// be taken over, those still waiting and those blocking.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufNachversuch(
        FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung aktualisierung)
    {
        FeldtestBetaFolgebelegFeldlaufNachversuch.Clear();
        foreach (var rueckwirkung in aktualisierung.Rueckwirkungen)
        {
            FeldtestBetaFolgebelegFeldlaufNachversuch.Add(
                new FeldtestBetaFolgebelegFeldlaufNachversuchPunktZeile(rueckwirkung));
        }

        FeldtestBetaFolgebelegFeldlaufNachversuchStatus =
            $"{aktualisierung.Status}: {aktualisierung.Kurzfassung} " +
            $"Übernahmebereit {aktualisierung.UebernehmbarePunkte}, wartend {aktualisierung.WartendePunkte}, " +
            $"blockierend {aktualisierung.BlockierendePunkte}. " +
            $"Nächste Aktion: {aktualisierung.NaechsteAktion}";
    }

    /// <summary>
    /// Mirrors the return flow of the follow-up trial. The counts for done, reopened and blocking
    /// points are printed side by side.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegNachversuchRuecklauf(
        FunkbrueckeBetaFolgebelegNachversuchRuecklauf ruecklauf)
    {
        FeldtestBetaFolgebelegNachversuchRuecklauf.Clear();
        foreach (var punkt in ruecklauf.Punkte)
        {
            FeldtestBetaFolgebelegNachversuchRuecklauf.Add(
                new FeldtestBetaFolgebelegNachversuchRuecklaufPunktZeile(punkt));
        }

        FeldtestBetaFolgebelegNachversuchRuecklaufStatus =
            $"{ruecklauf.Status}: {ruecklauf.Kurzfassung} " +
            $"Erledigt {ruecklauf.ErledigtePunkte}, offen {ruecklauf.WiederOffenePunkte}, " +
            $"blockierend {ruecklauf.BlockierendePunkte}. " +
            $"Nächste Aktion: {ruecklauf.NaechsteAktion}";
    }

    /// <summary>
    /// Fb2 measurement preparation: one row per point, plus the total of measurement points, the
    /// open ones and the blocking return-flow points.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2Messvorbereitung(
        FunkbrueckeBetaFolgebelegFb2Messvorbereitung messvorbereitung)
    {
        FeldtestBetaFolgebelegFb2Messvorbereitung.Clear();
        foreach (var punkt in messvorbereitung.Punkte)
        {
            FeldtestBetaFolgebelegFb2Messvorbereitung.Add(
                new FeldtestBetaFolgebelegFb2MesspunktZeile(punkt));
        }

        FeldtestBetaFolgebelegFb2MessvorbereitungStatus =
            $"{messvorbereitung.Status}: {messvorbereitung.Kurzfassung} " +
            $"Messpunkte {messvorbereitung.Messpunkte}, offen {messvorbereitung.OffeneMesspunkte}, " +
            $"blockierender Rücklauf {messvorbereitung.BlockierendeRuecklaufpunkte}. " +
            $"Nächste Aktion: {messvorbereitung.NaechsteAktion}";
    }

    /// <summary>
    /// Fb2 measurement return: the counts of usable, open and blocked measurement points are
    /// printed in the status line.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2Messruecklauf(
        FunkbrueckeBetaFolgebelegFb2Messruecklauf messruecklauf)
    {
        FeldtestBetaFolgebelegFb2Messruecklauf.Clear();
        foreach (var punkt in messruecklauf.Punkte)
        {
            FeldtestBetaFolgebelegFb2Messruecklauf.Add(
                new FeldtestBetaFolgebelegFb2MessruecklaufPunktZeile(punkt));
        }

        FeldtestBetaFolgebelegFb2MessruecklaufStatus =
            $"{messruecklauf.Status}: {messruecklauf.Kurzfassung} " +
            $"Verwertbar {messruecklauf.VerwertbareMesspunkte}, offen {messruecklauf.OffeneMesspunkte}, " +
            $"blockiert {messruecklauf.BlockierteMesspunkte}. " +
            $"Nächste Aktion: {messruecklauf.NaechsteAktion}";
    }

    /// <summary>
    /// The traffic-light reasons become rows. The status line adds only whether the result may
    /// serve as a report attachment.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2Laborampel(
        FunkbrueckeBetaFolgebelegFb2Laborampel laborampel)
    {
        FeldtestBetaFolgebelegFb2LaborampelGruende.Clear();
        foreach (var grund in laborampel.Gruende)
        {
            FeldtestBetaFolgebelegFb2LaborampelGruende.Add(
                new FeldtestBetaFolgebelegFb2LaborampelGrundZeile(grund));
        }

        FeldtestBetaFolgebelegFb2LaborampelStatus =
            $"{laborampel.Status}: {laborampel.Kurzfassung} " +
            $"Berichtanlage {(laborampel.DarfAlsBerichtanlageDienen ? "ja" : "nein")}. " +
            $"Nächste Aktion: {laborampel.NaechsteAktion}";
    }

    /// <summary>
    /// The start check prints its decision text and whether the Fb2 lab is carried along, shown as
    /// "ja" or "nein".
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2FeldlaufStartpruefung(
        FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung startpruefung)
    {
        FeldtestBetaFolgebelegFb2FeldlaufStartpruefungPruefpunkte.Clear();
        foreach (var pruefpunkt in startpruefung.Pruefpunkte)
        {
            FeldtestBetaFolgebelegFb2FeldlaufStartpruefungPruefpunkte.Add(
                new FeldtestBetaFolgebelegFb2FeldlaufStartpruefungPunktZeile(pruefpunkt));
        }

        FeldtestBetaFolgebelegFb2FeldlaufStartpruefungStatus =
            $"{startpruefung.Status}: {startpruefung.Kurzfassung} " +
            $"Entscheidung: {startpruefung.Entscheidung}. " +
            $"FB2-Labor mitführen {(startpruefung.Fb2LaborMitfuehren ? "ja" : "nein")}. " +
            $"Nächste Aktion: {startpruefung.NaechsteAktion}";
    }

    /// <summary>
    /// Besides rows and status, the coupling's Vorlesezeile is copied into its own property.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2StartprotokollKopplung(
        FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung kopplung)
    {
        FeldtestBetaFolgebelegFb2StartprotokollKopplungPruefpunkte.Clear();
        foreach (var pruefpunkt in kopplung.Pruefpunkte)
        {
            FeldtestBetaFolgebelegFb2StartprotokollKopplungPruefpunkte.Add(
                new FeldtestBetaFolgebelegFb2StartprotokollKopplungPunktZeile(pruefpunkt));
        }

        FeldtestBetaFolgebelegFb2StartprotokollKopplungStatus =
            $"{kopplung.Status}: {kopplung.Kurzfassung} " +
            $"Ergänzung {(kopplung.StartprotokollErgaenzungBereit ? "bereit" : "wartet")}. " +
            $"FB1/Mesh-Start blockiert {(kopplung.BlockiertFb1MeshStart ? "ja" : "nein")}. " +
            $"Nächste Aktion: {kopplung.NaechsteAktion}";
        // The text is copied as it stands; no label is added, unlike the release-chain lines.
        FeldtestBetaFolgebelegFb2StartprotokollKopplungZeile = kopplung.Vorlesezeile;
    }

    /// <summary>
    /// Unlike the other methods, rows here are built from a formatted string instead of from the
    /// point object, so the row holds only the text composed below.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpStartentscheidung(
        FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung entscheidung)
    {
        FeldtestBetaFolgebelegFb2MvpStartentscheidungPunkte.Clear();
        foreach (var punkt in entscheidung.Punkte)
        {
            // The "00" format pads the number to at least two digits: Nummer 3 becomes "03", and
            // 12 and 123 stay "12" and "123".
            FeldtestBetaFolgebelegFb2MvpStartentscheidungPunkte.Add(
                new FeldtestBetaFolgebelegFb2MvpStartentscheidungPunktZeile(
                    $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} " +
                    $"Freigabe: {punkt.Freigabe} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // The status line reports whether the MVP test is prepared and whether productive Fb2 TX
        // stays blocked, each shown as a separate verdict.
        FeldtestBetaFolgebelegFb2MvpStartentscheidungStatus =
            $"{entscheidung.Status}: {entscheidung.Kurzfassung} " +
            $"MVP-Test {(entscheidung.MvpTestVorbereitet ? "vorbereitet" : "wartet")}. " +
            $"Produktiver FB2-TX weiter gesperrt {(entscheidung.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. " +
            $"Nächste Aktion: {entscheidung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpStartentscheidungZeile = entscheidung.Entscheidungszeile;
    }

    /// <summary>
    /// Rows are formatted the same way as in the MVP start decision, so both lists share one row
    /// layout.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpAudioPttPruefung(
        FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung pruefung)
    {
        FeldtestBetaFolgebelegFb2MvpAudioPttPruefungPunkte.Clear();
        foreach (var punkt in pruefung.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpAudioPttPruefungPunkte.Add(
                new FeldtestBetaFolgebelegFb2MvpAudioPttPruefungPunktZeile(
                    $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} " +
                    $"Freigabe: {punkt.Freigabe} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Three flags follow one another: whether the check is ready, whether productive Fb2 TX
        // stays blocked, and whether single tests are manual only.
        FeldtestBetaFolgebelegFb2MvpAudioPttPruefungStatus =
            $"{pruefung.Status}: {pruefung.Kurzfassung} " +
            $"Prüfung {(pruefung.AudioPttPruefungBereit ? "bereit" : "wartet")}. " +
            $"Produktiver FB2-TX weiter gesperrt {(pruefung.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. " +
            $"Einzeltest nur manuell {(pruefung.EinzeltestNurManuell ? "ja" : "nein")}. " +
            $"Nächste Aktion: {pruefung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpAudioPttPruefungZeile = pruefung.Freigabezeile;
    }

    /// <summary>
    /// Rows use the same numbered text layout as the two MVP methods above.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpAudioAusgabepfad(
        FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad ausgabepfad)
    {
        FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadPunkte.Clear();
        foreach (var punkt in ausgabepfad.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadPunkte.Add(
                new FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadPunktZeile(
                    $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} " +
                    $"Freigabe: {punkt.Freigabe} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // The N0 and 0.00 formats follow the current culture. With a German culture, AbtastrateHz
        // 48000 prints "48.000" and a peak limit of 0.5 prints "0,50"; with an English culture
        // they print "48,000" and "0.50".
        FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadStatus =
            $"{ausgabepfad.Status}: {ausgabepfad.Kurzfassung} " +
            $"Pfad {(ausgabepfad.AudioAusgabepfadVorbereitet ? "vorbereitet" : "wartet")}. " +
            $"Audio {(ausgabepfad.AudioAusgabeGesperrt ? "gesperrt" : "freigegeben")}. " +
            $"PTT {(ausgabepfad.PttGesperrt ? "gesperrt" : "prüfen")}. " +
            $"Format/Pegel {(ausgabepfad.FormatUndPegelGrenzenBelegt ? "belegt" : "prüfen")} " +
            $"({ausgabepfad.ErwartetesAudioformat}, {ausgabepfad.AbtastrateHz:N0} Hz, " +
            $"max {ausgabepfad.SpitzenwertGrenze:0.00}/{ausgabepfad.EffektivwertGrenze:0.00}). " +
            $"Rückfall {(ausgabepfad.RueckfallpfadBelegt ? "belegt" : "offen")}. " +
            $"Produktiver FB2-TX weiter gesperrt {(ausgabepfad.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. " +
            $"Nächste Aktion: {ausgabepfad.NaechsteAktion}";
        // Pfadzeile is copied as it stands into its own property, apart from the status line.
        FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadZeile = ausgabepfad.Pfadzeile;
    }
}
