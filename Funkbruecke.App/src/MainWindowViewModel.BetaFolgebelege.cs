/*
 * Builds the chain of beta field-test records, each stage from the one before it, with the records
 * themselves produced by `FunkbrueckeFeldtestBeta`. Each factory takes its predecessor as an
 * optional argument. When that argument is null, the factory calls the factory for the previous
 * stage, which does the same in turn, so calling a late stage with no arguments rebuilds the whole
 * chain from the current view-model state. Callers that already hold an intermediate record should
 * pass it, so that later stages reuse that same object instead of a fresh copy. Live state enters
 * at set stages: the selected multi-station case, the call signs, the FB2 operating profile, the
 * audio and PTT flags, and the recorded RX samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Only copies an already built record into the two bound display properties; nothing is
    /// computed or checked here.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit(FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit nacharbeit)
    {
        // Produces a line such as "OK: <summary> Abschlussnacharbeit bereit. Nächste Aktion:
        // <action>". The middle word is "gesperrt" when the paperwork is not ready.
        FeldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitStatus = nacharbeit.Status + ": " + nacharbeit.Kurzfassung + " Abschlussnacharbeit " + (nacharbeit.NacharbeitBereit ? "bereit" : "gesperrt") + ". Nächste Aktion: " + nacharbeit.NaechsteAktion;
        FeldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitZeile = nacharbeit.Nacharbeitszeile;
    }


    /// <summary>
    /// Each of the three inputs is optional; supplied ones are kept as given and only the missing
    /// ones are rebuilt from the current situation.
    /// </summary>
    private FunkbrueckeBetaFeldversuchsAblauf ErzeugeFeldtestBetaFeldversuchsAblauf(
        FunkbrueckeBetaFeldversuchsStartfreigabe? startfreigabe = null,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt>? testmodus = null,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt? arbeitspunkt = null)
    {
        // The situation snapshot and the open field-test data are computed whenever any input is
        // missing, but the open data only feeds the work point fallback.
        if (startfreigabe is null || testmodus is null || arbeitspunkt is null)
        {
            var lage = ErzeugeFeldtestBetaLage();
            // The order matters: the test mode is linked to the start release, and the work point
            // needs both, so each must be resolved before the next.
            startfreigabe ??= ErzeugeFeldtestBetaFeldversuchsStartfreigabe();
            testmodus ??= FunkbrueckeFeldtestBeta.VerknuepfeTestmodusMitStartfreigabe(lage.Item6, startfreigabe);
            var offeneFeldtestdaten = FunkbrueckeFeldtestBeta.ErzeugeOffeneFeldtestdaten(lage.Item7, lage.Rest.Item1, lage.Item2, lage.Rest.Item2, testmodus, lage.Rest.Item3, ErzeugeFeldtestBetaTechnikVorstartProbelauf(), ErzeugeFeldtestoffenVorpruefung());
            arbeitspunkt ??= ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt(startfreigabe, testmodus, lage.Item2, offeneFeldtestdaten);
        }

        // When the work point names a multi-station case, the run is ready only if the selected
        // case has that number. For example, point case 3 with selected case 2 gives false, and no
        // selection also gives false because null never equals an int. A work point without a case
        // number is always ready.
        var bereit = arbeitspunkt.MehrstationsFallNummer is int fallNummer
            ? AusgewaehlterFeldtestMehrstationsFall?.FallNummer == fallNummer
            : true;
        var ergebnisuebernahmeLage = ErmittleAktuelleErgebnisuebernahmeLage();
        return FunkbrueckeFeldtestBeta.ErzeugeFeldversuchsAblauf(
            startfreigabe,
            testmodus,
            arbeitspunkt,
            bereit,
            ergebnisuebernahmeLage.Pflichtfeldbereit,
            ergebnisuebernahmeLage.Blockiert);
    }

    /// <summary>
    /// Returns (false, false) when no case is selected or no test case can be built for it.
    /// Otherwise the first flag is true when the mandatory-field check reports "OK" in any letter
    /// case (so "ok" also counts), and the second carries the placeholder check's blocked flag.
    /// </summary>
    private (bool Pflichtfeldbereit, bool Blockiert) ErmittleAktuelleErgebnisuebernahmeLage()
    {
        var aktuellerMehrstationsfall = AusgewaehlterFeldtestMehrstationsFall;
        if (aktuellerMehrstationsfall is null)
        {
            return (false, false);
        }

        var testfall = ErzeugeMehrstationsTestfall(aktuellerMehrstationsfall);
        if (testfall is null)
        {
            return (false, false);
        }

        var ergebnis = ErzeugeAktuellesMehrstationsErgebnis(aktuellerMehrstationsfall);
        var pflicht = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(testfall, ergebnis);
        var platzhalter = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPlatzhalter(ergebnis);
        return (
            pflicht.Status.Equals("OK", StringComparison.OrdinalIgnoreCase),
            platzhalter.Blockiert);
    }

    /// <summary>
    /// Builds every input of the start candidate in dependency order from one start decision. The
    /// release situation and start protocol come from that decision. The protocol yields the
    /// field-trial start release, and the test mode is linked to that release. The technical start
    /// release feeds the pre-start trial run. Passing all three run inputs means the run-sequence
    /// factory skips its own fallback recomputation, so the candidate's parts share the same
    /// objects.
    /// </summary>
    private FunkbrueckeBetaV090Startkandidat ErzeugeFeldtestBetaV090Startkandidat()
    {
        var startentscheidung = ErzeugeFeldtestBetaStartentscheidung();
        var startfreigabe = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchsFreigabeLage(startentscheidung);
        var startprotokoll = ErzeugeFeldtestBetaStartprotokoll(startentscheidung);
        var feldversuchsstartfreigabe = ErzeugeFeldtestBetaFeldversuchsStartfreigabe(startprotokoll);
        var lage = ErzeugeFeldtestBetaLage();
        var feldversuchstestmodus = FunkbrueckeFeldtestBeta.VerknuepfeTestmodusMitStartfreigabe(lage.Item6, feldversuchsstartfreigabe);
        var technischeStartfreigabe = ErzeugeFeldtestBetaTechnischeStartfreigabe();
        // Unlike the fallback in the run-sequence factory, the trial run here receives the
        // technical start release built just above.
        var offeneFeldtestdaten = FunkbrueckeFeldtestBeta.ErzeugeOffeneFeldtestdaten(lage.Item7, lage.Rest.Item1, lage.Item2, lage.Rest.Item2, feldversuchstestmodus, lage.Rest.Item3, ErzeugeFeldtestBetaTechnikVorstartProbelauf(technischeStartfreigabe), ErzeugeFeldtestoffenVorpruefung());
        var arbeitspunkt = ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt(feldversuchsstartfreigabe, feldversuchstestmodus, lage.Item2, offeneFeldtestdaten);
        var feldversuchsablauf = ErzeugeFeldtestBetaFeldversuchsAblauf(feldversuchsstartfreigabe, feldversuchstestmodus, arbeitspunkt);
        var exportpaketPruefung = ErzeugeFeldtestBetaExportpaketPruefung();
        return FunkbrueckeFeldtestBeta.ErzeugeV090Startkandidat(startentscheidung, startfreigabe, feldversuchsstartfreigabe, feldversuchsablauf, arbeitspunkt, exportpaketPruefung);
    }

    /// <summary>
    /// The work point and export check passed here are built separately from the ones created
    /// inside the start candidate, so they are distinct objects from the current state.
    /// </summary>
    private FunkbrueckeBetaPraxisstart ErzeugeFeldtestBetaPraxisstart()
    {
        var Lage = ErzeugeFeldtestBetaLage();
        var technischeStartfreigabe = ErzeugeFeldtestBetaTechnischeStartfreigabe();
        return FunkbrueckeFeldtestBeta.ErzeugePraxisstart(
            ErzeugeFeldtestBetaV090Startkandidat(),
            technischeStartfreigabe,
            Lage.Rest.Item1,
            ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt(),
            ErzeugeFeldtestBetaExportpaketPruefung());
    }

    /// <summary>
    /// The recipient is the mesh target, trimmed and upper-cased, when one is set (" x1 " becomes
    /// "X1"). Otherwise it is the lead station call sign unchanged. The own call sign is passed
    /// twice, once on its own and once as sender, with the local current time.
    /// </summary>
    private FunkbrueckeBetaPraxisstartProtokoll ErzeugeFeldtestBetaPraxisstartProtokoll(FunkbrueckeBetaPraxisstart? praxisstart = null)
    {
        var sender = EigenesRufzeichen;
        var empfänger = string.IsNullOrWhiteSpace(MeshZielRufzeichen) ? LeitstationRufzeichen : MeshZielRufzeichen.Trim().ToUpperInvariant();
        return FunkbrueckeFeldtestBeta.ErzeugePraxisstartProtokoll(
            praxisstart ?? ErzeugeFeldtestBetaPraxisstart(),
            DateTimeOffset.Now,
            EigenesRufzeichen,
            sender,
            empfänger);
    }

    /// <summary>
    /// Each missing input is rebuilt on its own, so the protocol, work point and checks made here
    /// don't share intermediate objects with one another.
    /// </summary>
    private FunkbrueckeBetaEchterVersuchVorbereitung ErzeugeFeldtestBetaEchterVersuchVorbereitung(
        FunkbrueckeBetaPraxisstartProtokoll? praxisstartProtokoll = null,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt? arbeitspunkt = null,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung = null,
        FunkbrueckeBetaExportpaketPruefung? exportpaketPruefung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeEchterVersuchVorbereitung(
            praxisstartProtokoll ?? ErzeugeFeldtestBetaPraxisstartProtokoll(),
            arbeitspunkt ?? ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt(),
            funkdatenPruefung ?? ErzeugeFeldtestBetaFunkdatenPruefung(),
            exportpaketPruefung ?? ErzeugeFeldtestBetaExportpaketPruefung());
    }

    private FunkbrueckeBetaNachversuchAuswertung ErzeugeFeldtestBetaNachversuchAuswertung(
        FunkbrueckeBetaEchterVersuchVorbereitung? vorbereitung = null,
        FunkbrueckeBetaFunkdatenPruefung? funkdatenPruefung = null,
        FunkbrueckeBetaExportpaketPruefung? exportpaketPruefung = null)
    {
        // Both checks are resolved once and handed to the preparation fallback and to the
        // evaluation, so the two see the same check objects.
        var pruefungFunkdaten = funkdatenPruefung ?? ErzeugeFeldtestBetaFunkdatenPruefung();
        var pruefungExport = exportpaketPruefung ?? ErzeugeFeldtestBetaExportpaketPruefung();
        return FunkbrueckeFeldtestBeta.ErzeugeNachversuchAuswertung(
            vorbereitung ?? ErzeugeFeldtestBetaEchterVersuchVorbereitung(funkdatenPruefung: pruefungFunkdaten, exportpaketPruefung: pruefungExport),
            pruefungFunkdaten,
            pruefungExport);
    }

    private FunkbrueckeBetaVersuchslaufkarte ErzeugeFeldtestBetaVersuchslaufkarte(
        FunkbrueckeBetaEchterVersuchVorbereitung? vorbereitung = null,
        FunkbrueckeBetaNachversuchAuswertung? nachversuch = null)
    {
        // The preparation is resolved first so that the evaluation fallback builds on it rather
        // than on a second, separately built preparation.
        var vorbereitungWert = vorbereitung ?? ErzeugeFeldtestBetaEchterVersuchVorbereitung();
        var nachversuchWert = nachversuch ?? ErzeugeFeldtestBetaNachversuchAuswertung(vorbereitungWert);
        return FunkbrueckeFeldtestBeta.ErzeugeVersuchslaufkarte(vorbereitungWert, nachversuchWert);
    }

    /// <summary>
    /// From here each stage takes only its predecessor. A null argument rebuilds the full chain
    /// back through run card, evaluation and preparation.
    /// </summary>
    private FunkbrueckeBetaVersuchslaufkarteFolgebelege ErzeugeFeldtestBetaVersuchslaufkarteFolgebelege(
        FunkbrueckeBetaVersuchslaufkarte? laufkarte = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeVersuchslaufkarteFolgebelege(laufkarte ?? ErzeugeFeldtestBetaVersuchslaufkarte());
    }

    /// <summary>
    /// The start order is derived only from the follow-up records; nothing from the view model
    /// enters here.
    /// </summary>
    private FunkbrueckeBetaFolgebelegStartreihenfolge ErzeugeFeldtestBetaFolgebelegStartreihenfolge(
        FunkbrueckeBetaVersuchslaufkarteFolgebelege? folgebelege = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegStartreihenfolge(folgebelege ?? ErzeugeFeldtestBetaVersuchslaufkarteFolgebelege());
    }

    private FunkbrueckeBetaFolgebelegDurchfuehrungsplan ErzeugeFeldtestBetaFolgebelegDurchfuehrungsplan(
        FunkbrueckeBetaFolgebelegStartreihenfolge? startreihenfolge = null)
    {
        // Only the start order feeds the execution plan; without it the start order, follow-up
        // records and run card are rebuilt first.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegDurchfuehrungsplan(startreihenfolge ?? ErzeugeFeldtestBetaFolgebelegStartreihenfolge());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufBegleitung ErzeugeFeldtestBetaFolgebelegFeldlaufBegleitung(
        FunkbrueckeBetaFolgebelegDurchfuehrungsplan? durchfuehrungsplan = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufBegleitung(durchfuehrungsplan ?? ErzeugeFeldtestBetaFolgebelegDurchfuehrungsplan());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufErfassung ErzeugeFeldtestBetaFolgebelegFeldlaufErfassung(
        FunkbrueckeBetaFolgebelegFeldlaufBegleitung? feldlauf = null)
    {
        // The field-run capture takes only the field-run accompaniment and adds no view-model
        // input.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufErfassung(feldlauf ?? ErzeugeFeldtestBetaFolgebelegFeldlaufBegleitung());
    }

    private FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung ErzeugeFeldtestBetaFolgebelegFeldlaufNachversuchAktualisierung(
        FunkbrueckeBetaFolgebelegFeldlaufErfassung? erfassung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachversuchAktualisierung(erfassung ?? ErzeugeFeldtestBetaFolgebelegFeldlaufErfassung());
    }

    private FunkbrueckeBetaFolgebelegNachversuchRuecklauf ErzeugeFeldtestBetaFolgebelegNachversuchRuecklauf(
        FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung? aktualisierung = null)
    {
        // Only the follow-up update feeds the return record; its fallback runs the whole preceding
        // chain.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegNachversuchRuecklauf(aktualisierung ?? ErzeugeFeldtestBetaFolgebelegFeldlaufNachversuchAktualisierung());
    }

    private FunkbrueckeBetaFolgebelegFb2Messvorbereitung ErzeugeFeldtestBetaFolgebelegFb2Messvorbereitung(
        FunkbrueckeBetaFolgebelegNachversuchRuecklauf? ruecklauf = null)
    {
        // The current FB2 operating profile and a fixed label are combined with the return record
        // at this stage.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Messvorbereitung(
            ruecklauf ?? ErzeugeFeldtestBetaFolgebelegNachversuchRuecklauf(),
            ErmittleFb2Betriebsprofil(),
            "FB2-Feldlauf-Messbezug");
    }

    private FunkbrueckeBetaFolgebelegFb2Messruecklauf ErzeugeFeldtestBetaFolgebelegFb2Messruecklauf(
        FunkbrueckeBetaFolgebelegFb2Messvorbereitung? messvorbereitung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Messruecklauf(
            messvorbereitung ?? ErzeugeFeldtestBetaFolgebelegFb2Messvorbereitung());
    }

    /// <summary>
    /// The lab light is derived from the measurement return alone.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2Laborampel ErzeugeFeldtestBetaFolgebelegFb2Laborampel(
        FunkbrueckeBetaFolgebelegFb2Messruecklauf? messruecklauf = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Laborampel(
            messruecklauf ?? ErzeugeFeldtestBetaFolgebelegFb2Messruecklauf());
    }

    private FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung ErzeugeFeldtestBetaFolgebelegFb2FeldlaufStartpruefung(
        FunkbrueckeBetaFolgebelegFb2Laborampel? laborampel = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2FeldlaufStartpruefung(
            laborampel ?? ErzeugeFeldtestBetaFolgebelegFb2Laborampel());
    }

    /// <summary>
    /// The two inputs fall back independently: the start protocol is rebuilt from the current start
    /// decision, and the start check is rebuilt through the whole FB2 measurement chain.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung ErzeugeFeldtestBetaFolgebelegFb2StartprotokollKopplung(
        FunkbrueckeBetaStartprotokoll? startprotokoll = null,
        FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung? startpruefung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2StartprotokollKopplung(
            startprotokoll ?? ErzeugeFeldtestBetaStartprotokoll(),
            startpruefung ?? ErzeugeFeldtestBetaFolgebelegFb2FeldlaufStartpruefung());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung ErzeugeFeldtestBetaFolgebelegFb2MvpStartentscheidung(
        FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung? kopplung = null)
    {
        // The operating profile is read again here, so a profile changed since the measurement
        // preparation is reflected in the start decision.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpStartentscheidung(
            kopplung ?? ErzeugeFeldtestBetaFolgebelegFb2StartprotokollKopplung(),
            ErmittleFb2Betriebsprofil());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung ErzeugeFeldtestBetaFolgebelegFb2MvpAudioPttPruefung(
        FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung? entscheidung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioPttPruefung(
            entscheidung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpStartentscheidung());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad ErzeugeFeldtestBetaFolgebelegFb2MvpAudioAusgabepfad(
        FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung? pruefung = null)
    {
        // Live device state enters here: the selected output's name (null when none is selected),
        // whether FB2 test audio is released, whether PTT is active, and whether real PTT is
        // released for the send engine.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioAusgabepfad(
            pruefung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpAudioPttPruefung(),
            AusgewaehlterAudioAusgang?.Name,
            Fb2TestaudioFreigegeben,
            PttAktiv,
            SendemotorEchtePttFreigegeben);
    }

    private FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung ErzeugeFeldtestBetaFolgebelegFb2MvpTestaudioVorbereitung(
        FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad? ausgabepfad = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpTestaudioVorbereitung(
            ausgabepfad ?? ErzeugeFeldtestBetaFolgebelegFb2MvpAudioAusgabepfad());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufFuehrung(
        FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung? testaudio = null)
    {
        // When no artifact balance can be loaded, the record gets false, status "Warnung" and one
        // deviation, so a missing balance never reads as deviation-free.
        var artefaktBilanz = LadeAktuelleFb2MvpArtefaktBilanz();
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpTestlaufFuehrung(
            testaudio ?? ErzeugeFeldtestBetaFolgebelegFb2MvpTestaudioVorbereitung(),
            artefaktBilanz is not null,
            artefaktBilanz?.Status ?? "Warnung",
            artefaktBilanz?.Abweichungen ?? 1,
            true);
    }

    private FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan ErzeugeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplan(
        FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung? fuehrung = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLauffaehigkeitsplan(
            fuehrung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufFuehrung());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe ErzeugeFeldtestBetaFolgebelegFb2MvpEinzeltestFreigabe(
        FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan? plan = null,
        FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitung? testaudio = null)
    {
        // The plan and the test-audio preparation fall back independently. When both are null, the
        // plan's own chain builds one test-audio preparation and this call builds a second.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpEinzeltestFreigabe(
            plan ?? ErzeugeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsplan(),
            testaudio ?? ErzeugeFeldtestBetaFolgebelegFb2MvpTestaudioVorbereitung());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung ErzeugeFeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung(
        FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabe? freigabe = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioTestausgabeVorbereitung(
            freigabe ?? ErzeugeFeldtestBetaFolgebelegFb2MvpEinzeltestFreigabe());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe ErzeugeFeldtestBetaFolgebelegFb2MvpLokaleAudioausgabe(
        FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung? vorbereitung = null)
    {
        // Passes the recorded outcome of the local playback (whether it ran and whether it ran
        // without error), the current PTT state and a fixed false.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLokaleAudioausgabe(
            vorbereitung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung(),
            _fb2MvpLokaleAudioausgabeAusgefuehrt,
            _fb2MvpLokaleAudioausgabeFehlerfrei,
            PttAktiv,
            false);
    }

    private FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassung(
        FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe? ausgabe = null)
    {
        var lokaleAusgabe = ausgabe ?? ErzeugeFeldtestBetaFolgebelegFb2MvpLokaleAudioausgabe();
        // The sample count prefers live RX samples. When that buffer is empty, it takes the local
        // playback's sample count if playback ran, else 0. For example, no live samples and a
        // playback of 4800 samples gives 4800.
        var erfassteSamples = _liveRxSamples.Count > 0
            ? _liveRxSamples.Count
            : _fb2MvpLokaleAudioausgabeAusgefuehrt ? _fb2MvpLokaleAudioausgabeSamples : 0;
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpGeraeteLoopbackErfassung(
            lokaleAusgabe,
            AudioEingangAktiv,
            erfassteSamples,
            true);
    }

    private FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback ErzeugeFeldtestBetaFolgebelegFb2MvpRxErkennungLoopback(
        FunkbrueckeBetaFolgebelegFb2MvpGeraeteLoopbackErfassung? loopback = null)
    {
        var geraeteLoopback = loopback ?? ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassung();
        // A frame counts as recognized when the loopback is ready or when the last live RX frame
        // text contains "FB2" in any letter case. The symbol window is taken from the loopback
        // only then and is 0 otherwise; the last argument is always 0.
        var frameErkannt = geraeteLoopback.GeraeteLoopbackBereit || _letzterLiveRxRahmen.Contains("FB2", StringComparison.OrdinalIgnoreCase);
        var symbolfenster = frameErkannt ? geraeteLoopback.Symbolfenster : 0;
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpRxErkennungLoopback(
            geraeteLoopback,
            frameErkannt,
            symbolfenster,
            0);
    }

    private FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel ErzeugeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampel(
        FunkbrueckeBetaFolgebelegFb2MvpRxErkennungLoopback? erkennung = null)
    {
        // The readiness light is derived from the RX recognition record alone.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLauffaehigkeitsampel(
            erkennung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpRxErkennungLoopback());
    }

    private FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufDiagnose(
        FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel? ampel = null)
    {
        // The diagnosis gets three fixed true flags, a fixed chain label and a fixed count, so
        // only the light, and through it the whole chain, varies between calls.
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpTestlaufDiagnose(
            ampel ?? ErzeugeFeldtestBetaFolgebelegFb2MvpLauffaehigkeitsampel(),
            true,
            true,
            true,
            "Audio-RX-Schattenkette",
            7);
    }
}
