/*
 * Extends an existing field-test report with the start-protocol chain. One method derives a long
 * sequence of stage objects, most of which take the previous stage or several earlier ones as
 * input, and turns each stage into a report section. The view model supplies live state such as
 * Fb1HorchfensterStatus, LetzterPaketRahmen, SendemotorStatus and EigenesRufzeichen, along with
 * its own ErzeugeFeldtestBeta helpers; FunkbrueckeFeldtestBeta builds most stages and most
 * sections. All sections are appended behind the report's existing ones, an overall status is
 * reduced from them, and a copy of the report carries the longer summary and the chosen next
 * action. Call order matters because later stages consume earlier results.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Returns a new report built with `with`; the passed bericht is only read here, so callers
    /// must use the returned value. Every stage is rebuilt on each call, so the result reflects
    /// view-model state at that moment. Sections are appended, not merged. Passing an already
    /// extended report back in would therefore list every section of this chain a second time, and
    /// its old summary would be prefixed to a second full status list.
    /// </summary>
    private FunkbrueckeFeldtestBerichtVorlage ErgaenzeFeldtestBerichtStartprotokoll(
        FunkbrueckeFeldtestBerichtVorlage bericht)
    {
        // The start protocol is the root of the chain and is reused far downstream. It feeds the
        // start release here and is passed again to the FB2 start-protocol coupling and to the
        // feldlaufAbhakplan stage, so one instance ties those sections together. Its Freigabe
        // value opens the status list in the summary.
        var startprotokoll = ErzeugeFeldtestBetaStartprotokoll();
        // The start release derives from the protocol. Its StartFreigegeben flag yields
        // "freigegeben" or "noch offen" in the summary. Its NaechsteAktion becomes the report's
        // next action only when the overall status computed at the end is exactly "OK".
        var startfreigabe = ErzeugeFeldtestBetaFeldversuchsStartfreigabe(startprotokoll);
        // The flow stage takes only the start release. Its Status appears in the summary under
        // "Vorstart im Ablauf".
        var ablauf = ErzeugeFeldtestBetaFeldversuchsAblauf(startfreigabe);
        // The radio data check takes no input and is built once. The same object goes to the
        // real-trial preparation, the post-trial evaluation and the closing rework, so all three
        // are judged against one result rather than three separately built ones.
        var funkdatenpruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        // Sections are created right after their stages but are only collected in the Append chain
        // at the end. That chain, not the order of creation, decides where each section appears in
        // the report.
        var startprotokollAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeStartprotokollBerichtAbschnitt(startprotokoll);
        var startfreigabeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchsStartfreigabeBerichtAbschnitt(startfreigabe);
        var ablaufAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchsAblaufBerichtAbschnitt(ablauf);

        // praxisstart is kept in its own variable, separate from its protocol, because the
        // start-run package much further down needs the raw value next to the real trial and the
        // run card.
        var praxisstart = ErzeugeFeldtestBetaPraxisstart();
        // The practice-start protocol derives from praxisstart. Its Freigabe is written into the
        // summary, and the protocol is the first input of the real-trial preparation.
        var praxisstartprotokoll = ErzeugeFeldtestBetaPraxisstartProtokoll(praxisstart);
        var praxisstartprotokollAbschnitt = FunkbrueckeFeldtestBeta.ErzeugePraxisstartProtokollBerichtAbschnitt(
            praxisstartprotokoll);
        // The real-trial preparation combines the practice-start protocol with the shared radio
        // data check; the middle argument is null at this call. Its Freigabe goes into the
        // summary, and the object is reused for the post-trial evaluation, the run card and the
        // start-run package.
        var echterVersuch = ErzeugeFeldtestBetaEchterVersuchVorbereitung(praxisstartprotokoll, null, funkdatenpruefung);
        var echterVersuchAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeEchterVersuchVorbereitungBerichtAbschnitt(
            echterVersuch);
        // The post-trial evaluation reads the real trial and the same radio data check. Its
        // VersuchBestanden flag gives "bestanden" or "offen" in the summary. The object comes back
        // much later as an input of the field-run Nachlaufbeleg, which links that stage to this
        // early trial outcome.
        var nachversuch = ErzeugeFeldtestBetaNachversuchAuswertung(echterVersuch, funkdatenpruefung);

        var nachversuchAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeNachversuchAuswertungBerichtAbschnitt(nachversuch);
        // The run card pairs the trial preparation with its evaluation. From here each follow-up
        // document takes only the one before it: follow-up records, start order, execution plan,
        // field-run support, field-run capture, post-trial update and post-trial return. None of
        // these calls can move above its predecessor without changing its input.
        var versuchslaufkarte = FunkbrueckeFeldtestBeta.ErzeugeVersuchslaufkarte(echterVersuch, nachversuch);
        var versuchslaufkarteAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeVersuchslaufkarteBerichtAbschnitt(
            versuchslaufkarte);
        var folgebelege = FunkbrueckeFeldtestBeta.ErzeugeVersuchslaufkarteFolgebelege(versuchslaufkarte);
        var folgebelegeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeVersuchslaufkarteFolgebelegeBerichtAbschnitt(
            folgebelege);
        var startreihenfolge = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegStartreihenfolge(folgebelege);
        var startreihenfolgeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegStartreihenfolgeBerichtAbschnitt(
            startreihenfolge);
        var durchfuehrungsplan = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegDurchfuehrungsplan(startreihenfolge);
        var durchfuehrungsplanAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegDurchfuehrungsplanBerichtAbschnitt(
            durchfuehrungsplan);
        var feldlaufBegleitung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufBegleitung(durchfuehrungsplan);
        var feldlaufBegleitungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufBegleitungBerichtAbschnitt(
            feldlaufBegleitung);
        // The field-run capture is used beyond its direct successor. feldlaufAbhakplan further
        // down takes it together with the start protocol and the FB2 coupling, so this capture
        // stage connects the first chain to the later field-run records.
        var feldlaufErfassung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufErfassung(feldlaufBegleitung);
        var feldlaufErfassungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufErfassungBerichtAbschnitt(
            feldlaufErfassung);
        var feldlaufNachversuchAktualisierung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachversuchAktualisierung(
            feldlaufErfassung);
        var feldlaufNachversuchAktualisierungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachversuchAktualisierungBerichtAbschnitt(
            feldlaufNachversuchAktualisierung);
        // The post-trial return ends the follow-up document chain and becomes the starting point
        // of the FB2 measurement preparation below.
        var nachversuchRuecklauf = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegNachversuchRuecklauf(
            feldlaufNachversuchAktualisierung);
        var nachversuchRuecklaufAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegNachversuchRuecklaufBerichtAbschnitt(
            nachversuchRuecklauf);
        // The FB2 measurement preparation starts from the post-trial return, the current FB2
        // operating profile and a fixed reference label. ErmittleFb2Betriebsprofil is called again
        // for the MVP start decision below. Each of the two stages therefore reads the profile at
        // its own call rather than sharing one value held in a variable.
        var fb2Messvorbereitung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Messvorbereitung(
            nachversuchRuecklauf,
            ErmittleFb2Betriebsprofil(),
            "FB2-Feldlauf-Messbezug");
        var fb2MessvorbereitungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MessvorbereitungBerichtAbschnitt(
            fb2Messvorbereitung);
        // The measurement return, lab traffic light and field-run start check follow one after
        // another, and each takes only the stage directly above it.
        var fb2Messruecklauf = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Messruecklauf(fb2Messvorbereitung);
        var fb2MessruecklaufAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MessruecklaufBerichtAbschnitt(
            fb2Messruecklauf);
        var fb2Laborampel = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2Laborampel(fb2Messruecklauf);
        var fb2LaborampelAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2LaborampelBerichtAbschnitt(
            fb2Laborampel);
        var fb2FeldlaufStartpruefung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2FeldlaufStartpruefung(
            fb2Laborampel);
        var fb2FeldlaufStartpruefungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2FeldlaufStartpruefungBerichtAbschnitt(
            fb2FeldlaufStartpruefung);
        // The coupling joins the very first start protocol with the FB2 field-run start check. It
        // is the only FB2 stage passed directly into the later field-run line, through
        // feldlaufAbhakplan. The MVP stages after it contribute sections, statuses and summary
        // entries, but no later field-run stage takes any of them as input.
        var fb2StartprotokollKopplung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2StartprotokollKopplung(
            startprotokoll,
            fb2FeldlaufStartpruefung);
        var fb2StartprotokollKopplungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2StartprotokollKopplungBerichtAbschnitt(
            fb2StartprotokollKopplung);
        // The MVP start decision reads the FB2 operating profile a second time. This is the head
        // of the side chain that runs up to the ACK/NACK binding.
        var fb2MvpStartentscheidung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpStartentscheidung(
            fb2StartprotokollKopplung,
            ErmittleFb2Betriebsprofil());
        var fb2MvpStartentscheidungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpStartentscheidungBerichtAbschnitt(
            fb2MvpStartentscheidung);
        // The audio/PTT check branches in two directions. The output path leads to the test-audio
        // preparation, while the loopback branch below takes this check directly and continues
        // through the sample buffer, the RX lab event and the artefact record.
        var fb2MvpAudioPttPruefung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioPttPruefung(
            fb2MvpStartentscheidung);
        var fb2MvpAudioPttPruefungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioPttPruefungBerichtAbschnitt(
            fb2MvpAudioPttPruefung);
        // The output path comes from an instance helper of this view model, not from
        // FunkbrueckeFeldtestBeta. Only its section is built with the shared builder.
        var fb2MvpAudioAusgabepfad = ErzeugeFeldtestBetaFolgebelegFb2MvpAudioAusgabepfad(fb2MvpAudioPttPruefung);
        var fb2MvpAudioAusgabepfadAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioAusgabepfadBerichtAbschnitt(
            fb2MvpAudioAusgabepfad);
        var fb2MvpTestaudioVorbereitung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpTestaudioVorbereitung(
            fb2MvpAudioAusgabepfad);
        var fb2MvpTestaudioVorbereitungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpTestaudioVorbereitungBerichtAbschnitt(
            fb2MvpTestaudioVorbereitung);
        // Loopback takes the PTT check as input rather than the test-audio preparation, so this
        // branch does not depend on the output path above.
        var fb2MvpAudioLoopback = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioLoopback(fb2MvpAudioPttPruefung);
        var fb2MvpAudioLoopbackAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioLoopbackBerichtAbschnitt(
            fb2MvpAudioLoopback);
        var fb2MvpSamplepuffer = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpSamplepuffer(fb2MvpAudioLoopback);
        var fb2MvpSamplepufferAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpSamplepufferBerichtAbschnitt(
            fb2MvpSamplepuffer);
        var fb2MvpRxLaborereignis = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpRxLaborereignis(
            fb2MvpSamplepuffer);
        var fb2MvpRxLaborereignisAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpRxLaborereignisBerichtAbschnitt(
            fb2MvpRxLaborereignis);
        // The artefact record is used twice: for its own section through the shared builder, and
        // as the input of the view model's artefact-storage section on the next line.
        var fb2MvpArtefaktbeleg = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpArtefaktbeleg(fb2MvpRxLaborereignis);
        var fb2MvpArtefaktbelegAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpArtefaktbelegBerichtAbschnitt(
            fb2MvpArtefaktbeleg);
        // The artefact-storage and artefact-check sections come straight from view-model methods,
        // and no stage object is kept for either. The summary therefore reads their Status from
        // the section itself. The check section takes no input at all.
        var fb2MvpArtefaktSpeicherAbschnitt = ErzeugeFb2MvpArtefaktSpeicherBerichtAbschnitt(fb2MvpArtefaktbeleg);
        var fb2MvpArtefaktPruefungAbschnitt = ErzeugeFb2MvpArtefaktPruefungBerichtAbschnitt();
        // Test-run guidance returns to the output-path branch and derives from the test-audio
        // preparation, not from the loopback branch that ends at the artefact record.
        var fb2MvpTestlaufFuehrung = ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufFuehrung(
            fb2MvpTestaudioVorbereitung);
        var fb2MvpTestlaufFuehrungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpTestlaufFuehrungBerichtAbschnitt(
            fb2MvpTestlaufFuehrung);
        var fb2MvpLauffaehigkeitsplan = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLauffaehigkeitsplan(
            fb2MvpTestlaufFuehrung);
        var fb2MvpLauffaehigkeitsplanAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLauffaehigkeitsplanBerichtAbschnitt(
            fb2MvpLauffaehigkeitsplan);
        // The single-test release takes the capability plan and, a second time and directly, the
        // same test-audio preparation the plan was derived from. Both branches of that preparation
        // therefore meet here.
        var fb2MvpEinzeltestFreigabe = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpEinzeltestFreigabe(
            fb2MvpLauffaehigkeitsplan,
            fb2MvpTestaudioVorbereitung);
        var fb2MvpEinzeltestFreigabeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpEinzeltestFreigabeBerichtAbschnitt(
            fb2MvpEinzeltestFreigabe);
        // From the single-test release the chain runs in a strict line through test output, local
        // audio output, device loopback capture, RX detection, capability traffic light, test-run
        // diagnosis, audio input capture, capture/RX coupling, loopback artefact, guided test run,
        // device check preparation and radio-proximity preparation. Each step takes only its
        // predecessor, and most come from view-model helpers.
        var fb2MvpAudioTestausgabeVorbereitung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioTestausgabeVorbereitung(
            fb2MvpEinzeltestFreigabe);
        var fb2MvpAudioTestausgabeVorbereitungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioTestausgabeVorbereitungBerichtAbschnitt(
            fb2MvpAudioTestausgabeVorbereitung);
        var fb2MvpLokaleAudioausgabe = ErzeugeFeldtestBetaFolgebelegFb2MvpLokaleAudioausgabe(
            fb2MvpAudioTestausgabeVorbereitung);
        var fb2MvpLokaleAudioausgabeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLokaleAudioausgabeBerichtAbschnitt(
            fb2MvpLokaleAudioausgabe);
        var fb2MvpGeraeteLoopbackErfassung = ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassung(
            fb2MvpLokaleAudioausgabe);
        var fb2MvpGeraeteLoopbackErfassungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpGeraeteLoopbackErfassungBerichtAbschnitt(
            fb2MvpGeraeteLoopbackErfassung);
        var fb2MvpRxErkennungLoopback = ErzeugeFeldtestBetaFolgebelegFb2MvpRxErkennungLoopback(
            fb2MvpGeraeteLoopbackErfassung);
        var fb2MvpRxErkennungLoopbackAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpRxErkennungLoopbackBerichtAbschnitt(
            fb2MvpRxErkennungLoopback);
        // The capability traffic light is built by FunkbrueckeFeldtestBeta, although its input and
        // the next stage come from view-model helpers. Either way, it takes only the RX detection
        // stage.
        var fb2MvpLauffaehigkeitsampel = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLauffaehigkeitsampel(
            fb2MvpRxErkennungLoopback);
        var fb2MvpLauffaehigkeitsampelAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLauffaehigkeitsampelBerichtAbschnitt(
            fb2MvpLauffaehigkeitsampel);
        var fb2MvpTestlaufDiagnose = ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufDiagnose(
            fb2MvpLauffaehigkeitsampel);
        var fb2MvpTestlaufDiagnoseAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpTestlaufDiagnoseBerichtAbschnitt(
            fb2MvpTestlaufDiagnose);
        var fb2MvpAudioeingangErfassung = ErzeugeFeldtestBetaFolgebelegFb2MvpAudioeingangErfassung(
            fb2MvpTestlaufDiagnose);
        var fb2MvpAudioeingangErfassungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioeingangErfassungBerichtAbschnitt(
            fb2MvpAudioeingangErfassung);
        var fb2MvpCaptureRxKopplung = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureRxKopplung(
            fb2MvpAudioeingangErfassung);
        var fb2MvpCaptureRxKopplungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureRxKopplungBerichtAbschnitt(
            fb2MvpCaptureRxKopplung);
        var fb2MvpLoopbackArtefakt = ErzeugeFeldtestBetaFolgebelegFb2MvpLoopbackArtefakt(fb2MvpCaptureRxKopplung);
        var fb2MvpLoopbackArtefaktAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLoopbackArtefaktBerichtAbschnitt(
            fb2MvpLoopbackArtefakt);
        var fb2MvpGefuehrterTestlauf = ErzeugeFeldtestBetaFolgebelegFb2MvpGefuehrterTestlauf(fb2MvpLoopbackArtefakt);
        var fb2MvpGefuehrterTestlaufAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpGefuehrterTestlaufBerichtAbschnitt(
            fb2MvpGefuehrterTestlauf);
        var fb2MvpGeraetepruefungVorbereitung = ErzeugeFeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitung(
            fb2MvpGefuehrterTestlauf);
        var fb2MvpGeraetepruefungVorbereitungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpGeraetepruefungVorbereitungBerichtAbschnitt(
            fb2MvpGeraetepruefungVorbereitung);
        var fb2MvpFunknaeheVorbereitung = ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitung(
            fb2MvpGeraetepruefungVorbereitung);
        var fb2MvpFunknaeheVorbereitungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpFunknaeheVorbereitungBerichtAbschnitt(
            fb2MvpFunknaeheVorbereitung);
        // The capture measurement run is followed by WAV storage and then by an RX evaluation
        // derived from that storage stage. The storage object is kept because the target/actual
        // comparison and the device dry run both take it again.
        var fb2MvpCaptureMesslauf = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureMesslauf(fb2MvpFunknaeheVorbereitung);
        var fb2MvpCaptureMesslaufAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureMesslaufBerichtAbschnitt(
            fb2MvpCaptureMesslauf);
        var fb2MvpCaptureWavSpeicherung = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung(
            fb2MvpCaptureMesslauf);
        var fb2MvpCaptureWavSpeicherungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureWavSpeicherungBerichtAbschnitt(
            fb2MvpCaptureWavSpeicherung);
        var fb2MvpCaptureWavRxAuswertung = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertung(
            fb2MvpCaptureWavSpeicherung);
        var fb2MvpCaptureWavRxAuswertungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureWavRxAuswertungBerichtAbschnitt(
            fb2MvpCaptureWavRxAuswertung);
        // The target/actual comparison takes both the storage stage and its evaluation, so it
        // depends on both of them rather than on the evaluation alone.
        var fb2MvpCaptureSollIstVergleich = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleich(
            fb2MvpCaptureWavSpeicherung,
            fb2MvpCaptureWavRxAuswertung);
        var fb2MvpCaptureSollIstVergleichAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureSollIstVergleichBerichtAbschnitt(
            fb2MvpCaptureSollIstVergleich);
        var fb2MvpFt991aGeraetecheck = ErzeugeFeldtestBetaFolgebelegFb2MvpFt991aGeraetecheck(
            fb2MvpCaptureSollIstVergleich);
        var fb2MvpFt991aGeraetecheckAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpFt991aGeraetecheckBerichtAbschnitt(
            fb2MvpFt991aGeraetecheck);
        // The device dry run takes the device check together with the three capture stages that
        // check was built on. It therefore sees storage, evaluation and comparison directly and
        // not only through the device check.
        var fb2MvpGeraeteTrockenlauf = ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteTrockenlauf(
            fb2MvpFt991aGeraetecheck,
            fb2MvpCaptureWavSpeicherung,
            fb2MvpCaptureWavRxAuswertung,
            fb2MvpCaptureSollIstVergleich);
        var fb2MvpGeraeteTrockenlaufAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpGeraeteTrockenlaufBerichtAbschnitt(
            fb2MvpGeraeteTrockenlauf);
        // The radio-proximity decision, the two-station test preparation and the single-step test
        // order follow in a line from the dry run.
        var fb2MvpFunknaeheEntscheidung = ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidung(
            fb2MvpGeraeteTrockenlauf);
        var fb2MvpFunknaeheEntscheidungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpFunknaeheEntscheidungBerichtAbschnitt(
            fb2MvpFunknaeheEntscheidung);
        var fb2MvpZweiStationenTestvorbereitung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenTestvorbereitung(
            fb2MvpFunknaeheEntscheidung);
        var fb2MvpZweiStationenTestvorbereitungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenTestvorbereitungBerichtAbschnitt(
            fb2MvpZweiStationenTestvorbereitung);
        var fb2MvpZweiStationenEinzelschrittTestauftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(
            fb2MvpZweiStationenTestvorbereitung);
        var fb2MvpZweiStationenEinzelschrittTestauftragAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenEinzelschrittTestauftragBerichtAbschnitt(
            fb2MvpZweiStationenEinzelschrittTestauftrag);
        // The hard test-TX release derives from the single-step order. Both are then passed
        // together to the role check, the passive TX observation and the ACK/NACK binding.
        var fb2MvpZweiStationenHarteTestTxFreigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(
            fb2MvpZweiStationenEinzelschrittTestauftrag);
        var fb2MvpZweiStationenHarteTestTxFreigabeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenHarteTestTxFreigabeBerichtAbschnitt(
            fb2MvpZweiStationenHarteTestTxFreigabe);
        // The start role check is built inline, and only its section is kept. It counts toward the
        // report and the overall status, but no variable holds the stage and the summary text does
        // not name it.
        var fb2MvpFeldtestStartRollencheckAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpFeldtestStartRollencheckBerichtAbschnitt(
            ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(
                fb2MvpZweiStationenEinzelschrittTestauftrag,
                fb2MvpZweiStationenHarteTestTxFreigabe));
        // The passive TX observation takes the single-step order and the hard TX release. Its
        // section enters the report, but the summary skips it, just as it skips the single-step
        // order and the hard TX release.
        var fb2MvpZweiStationenPassiveTestTxBeobachtung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(
            fb2MvpZweiStationenEinzelschrittTestauftrag,
            fb2MvpZweiStationenHarteTestTxFreigabe);
        var fb2MvpZweiStationenPassiveTestTxBeobachtungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtungBerichtAbschnitt(
            fb2MvpZweiStationenPassiveTestTxBeobachtung);
        // The ACK/NACK binding takes all three two-station stages and closes the FB2 MVP side
        // chain. Its Status is the last stage-based FB2 entry in the summary.
        var fb2MvpZweiStationenAckNackAuftragsbindung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(
            fb2MvpZweiStationenEinzelschrittTestauftrag,
            fb2MvpZweiStationenHarteTestTxFreigabe,
            fb2MvpZweiStationenPassiveTestTxBeobachtung);
        var fb2MvpZweiStationenAckNackAuftragsbindungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenAckNackAuftragsbindungBerichtAbschnitt(
            fb2MvpZweiStationenAckNackAuftragsbindung);
        // These six sections come from parameterless view-model methods. They depend only on
        // view-model state, not on any stage computed in this method. The summary reads their
        // Status directly from each section.
        var fb2MvpRundlaufAuftragsbindungAbschnitt = ErzeugeFb2MvpRundlaufAuftragsbindungBerichtAbschnitt();
        var fb2MvpTrockenlaufProtokollHistorieAbschnitt = ErzeugeFb2MvpTrockenlaufProtokollHistorieBerichtAbschnitt();
        var fb2MvpQsoProtokollHistorieAbschnitt = ErzeugeFb2MvpQsoProtokollHistorieBerichtAbschnitt();
        var fb2MvpFeldtestAbnahmeAbschnitt = ErzeugeFb2MvpFeldtestAbnahmeBerichtAbschnitt();
        var fb2MvpFeldtestAbnahmeProtokollHistorieAbschnitt = ErzeugeFb2MvpFeldtestAbnahmeProtokollHistorieBerichtAbschnitt();
        var fb2MvpFeldtestAbnahmeProtokollPrueffaelleAbschnitt = ErzeugeFb2MvpFeldtestAbnahmeProtokollPrueffaelleBerichtAbschnitt();
        // feldlaufAbhakplan rejoins the main field-run line from three sources: the root start
        // protocol, the field-run capture and the FB2 start-protocol coupling.
        var feldlaufAbhakplan = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbhakplan(
            startprotokoll,
            feldlaufErfassung,
            fb2StartprotokollKopplung);
        var feldlaufAbhakplanAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbhakplanBerichtAbschnitt(
            feldlaufAbhakplan);
        // The next radio work point is computed once and shared by the evidence preparation and
        // the start order, so both refer to the same point.
        var feldlaufNaechsterPunkt = ErzeugeFeldtestBetaNaechstenFunkarbeitspunkt();
        // The multi-station test cases are requested here and requested again for the live return
        // further down, instead of being held in a variable.
        var feldlaufNachweisVorbereitung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachweisVorbereitung(
            feldlaufAbhakplan,
            feldlaufNaechsterPunkt,
            FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle());
        var feldlaufNachweisVorbereitungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachweisVorbereitungBerichtAbschnitt(
            feldlaufNachweisVorbereitung);
        // The evidence reconciliation compares the prepared evidence with the view model's
        // multi-station assessments. The result is reused for the start order, the Nachlaufbeleg
        // and the closing rework.
        var feldlaufNachweisAbgleich = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachweisAbgleich(
            feldlaufNachweisVorbereitung,
            ErzeugeMehrstationsBewertungen());
        var feldlaufNachweisAbgleichAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachweisAbgleichBerichtAbschnitt(
            feldlaufNachweisAbgleich);
        // The start order gathers feldlaufAbhakplan, the evidence preparation, the reconciliation
        // and the shared next work point. The start order itself is then an input of the
        // listening-window, transmit, closing-decision, practice-protocol and live-mask stages.
        var feldlaufStartauftrag = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufStartauftrag(
            feldlaufAbhakplan,
            feldlaufNachweisVorbereitung,
            feldlaufNachweisAbgleich,
            feldlaufNaechsterPunkt);
        var feldlaufStartauftragAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufStartauftragBerichtAbschnitt(
            feldlaufStartauftrag);
        // The Horchfensterbeleg combines the start order with a freshly computed FB1
        // listening-window start-release status and the current Fb1HorchfensterStatus property, so
        // it reflects view-model state at report time.
        var feldlaufHorchfensterbeleg = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufHorchfensterbeleg(
            feldlaufStartauftrag,
            ErzeugeFb1HorchfensterStartfreigabeStatus(),
            Fb1HorchfensterStatus);
        var feldlaufHorchfensterbelegAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufHorchfensterbelegBerichtAbschnitt(
            feldlaufHorchfensterbeleg);
        // The Sendebeleg reads LetzterPaketRahmen and SendemotorStatus from the view model. Two
        // reports built at different moments can therefore differ here even when all earlier
        // stages are equal.
        var feldlaufSendebeleg = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufSendebeleg(
            feldlaufStartauftrag,
            feldlaufHorchfensterbeleg,
            LetzterPaketRahmen,
            SendemotorStatus);
        var feldlaufSendebelegAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufSendebelegBerichtAbschnitt(
            feldlaufSendebeleg);
        // The Nachlaufbeleg reaches back to the early post-trial evaluation, next to the
        // Sendebeleg and the evidence reconciliation.
        var feldlaufNachlaufbeleg = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachlaufbeleg(
            feldlaufSendebeleg,
            feldlaufNachweisAbgleich,
            nachversuch);
        var feldlaufNachlaufbelegAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufNachlaufbelegBerichtAbschnitt(
            feldlaufNachlaufbeleg);
        // The closing decision looks at the start order, Horchfensterbeleg, Sendebeleg and
        // Nachlaufbeleg together. The rework below then adds the evidence reconciliation and the
        // radio data check built at the start.
        var feldlaufAbschlussentscheidung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussentscheidung(
            feldlaufStartauftrag,
            feldlaufHorchfensterbeleg,
            feldlaufSendebeleg,
            feldlaufNachlaufbeleg);
        var feldlaufAbschlussentscheidungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussentscheidungBerichtAbschnitt(
            feldlaufAbschlussentscheidung);
        var feldlaufAbschlussNacharbeit = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussNacharbeit(
            feldlaufAbschlussentscheidung,
            feldlaufNachweisAbgleich,
            funkdatenpruefung);
        var feldlaufAbschlussNacharbeitAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussNacharbeitBerichtAbschnitt(
            feldlaufAbschlussNacharbeit);
        // The closing protocol receives the local time with offset from DateTimeOffset.Now at the
        // moment of building, the own call sign and a "feldtest-berichte" subfolder joined onto
        // ErmittleDatenOrdner with the platform's path separator. Because of the clock value,
        // repeated calls can yield different protocols even with equal inputs.
        var feldlaufAbschlussprotokoll = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussprotokoll(
            feldlaufAbschlussentscheidung,
            feldlaufAbschlussNacharbeit,
            DateTimeOffset.Now,
            EigenesRufzeichen,
            Path.Combine(ErmittleDatenOrdner(), "feldtest-berichte"));
        var feldlaufAbschlussprotokollAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufAbschlussprotokollBerichtAbschnitt(
            feldlaufAbschlussprotokoll);
        // The practice protocol collects all seven field-run records from the start order through
        // the closing protocol.
        var feldlaufPraxisprotokoll = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufPraxisprotokoll(
            feldlaufStartauftrag,
            feldlaufHorchfensterbeleg,
            feldlaufSendebeleg,
            feldlaufNachlaufbeleg,
            feldlaufAbschlussentscheidung,
            feldlaufAbschlussNacharbeit,
            feldlaufAbschlussprotokoll);
        var feldlaufPraxisprotokollAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufPraxisprotokollBerichtAbschnitt(
            feldlaufPraxisprotokoll);
        // The live operator mask reuses the first four field-run records. In place of the closing
        // decision, rework and closing protocol, it takes the practice protocol that already
        // bundles them.
        var feldlaufLiveBedienmaske = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveBedienmaske(
            feldlaufStartauftrag,
            feldlaufHorchfensterbeleg,
            feldlaufSendebeleg,
            feldlaufNachlaufbeleg,
            feldlaufPraxisprotokoll);
        var feldlaufLiveBedienmaskeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveBedienmaskeBerichtAbschnitt(
            feldlaufLiveBedienmaske);
        // The live capture sheet takes the operator mask and, once more, the Nachlaufbeleg. The
        // live return then adds the second, separately requested set of multi-station test cases.
        var feldlaufLiveErfassungsbogen = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveErfassungsbogen(
            feldlaufLiveBedienmaske,
            feldlaufNachlaufbeleg);
        var feldlaufLiveErfassungsbogenAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveErfassungsbogenBerichtAbschnitt(
            feldlaufLiveErfassungsbogen);
        var feldlaufLiveRueckfuehrung = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveRueckfuehrung(
            feldlaufLiveErfassungsbogen,
            FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle());
        var feldlaufLiveRueckfuehrungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveRueckfuehrungBerichtAbschnitt(
            feldlaufLiveRueckfuehrung);
        // From the live return the chain runs in a line. The one exception is the closing
        // reconciliation, which takes both the live takeover and its storage check.
        var feldlaufLiveUebernahme = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(feldlaufLiveRueckfuehrung);
        var feldlaufLiveUebernahmeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveUebernahmeBerichtAbschnitt(
            feldlaufLiveUebernahme);
        var feldlaufLiveSpeicherpruefung = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(
            feldlaufLiveUebernahme);
        var feldlaufLiveSpeicherpruefungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveSpeicherpruefungBerichtAbschnitt(
            feldlaufLiveSpeicherpruefung);
        var feldlaufLiveAbschlussabgleich = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(
            feldlaufLiveUebernahme,
            feldlaufLiveSpeicherpruefung);
        var feldlaufLiveAbschlussabgleichAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveAbschlussabgleichBerichtAbschnitt(
            feldlaufLiveAbschlussabgleich);
        var feldlaufLiveNachversuchauftrag = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(
            feldlaufLiveAbschlussabgleich);
        var feldlaufLiveNachversuchauftragAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveNachversuchauftragBerichtAbschnitt(
            feldlaufLiveNachversuchauftrag);
        var feldlaufLiveNachversuchAbhakliste = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste(
            feldlaufLiveNachversuchauftrag);
        var feldlaufLiveNachversuchAbhaklisteAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveNachversuchAbhaklisteBerichtAbschnitt(
            feldlaufLiveNachversuchAbhakliste);
        // The last live stage is not only reported. It also becomes one input of the start-run
        // package below.
        var feldlaufLiveNachversuchAbschlussnachpruefung = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(
            feldlaufLiveNachversuchAbhakliste);
        var feldlaufLiveNachversuchAbschlussnachpruefungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefungBerichtAbschnitt(
            feldlaufLiveNachversuchAbschlussnachpruefung);
        // The start-run package reaches back to the practice start, the real trial and the run
        // card, adds the last live stage and an export-package check from the view model, and is
        // the root of the final start-run chain.
        var feldversuchStartlaufPaket = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufPaket(
            praxisstart,
            echterVersuch,
            versuchslaufkarte,
            feldlaufLiveNachversuchAbschlussnachpruefung,
            ErzeugeFeldtestBetaExportpaketPruefung());
        var feldversuchStartlaufPaketAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufPaketBerichtAbschnitt(
            feldversuchStartlaufPaket);
        // After the package, every start-run step takes exactly the preceding stage: checklist,
        // protocol, evidence reconciliation, handover order, feedback order, capture sheet,
        // capture check, takeover aid, takeover check, takeover order, takeover feedback,
        // follow-up release, and then the follow-up run steps.
        var feldversuchStartlaufCheckliste = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufCheckliste(
            feldversuchStartlaufPaket);
        var feldversuchStartlaufChecklisteAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufChecklisteBerichtAbschnitt(
            feldversuchStartlaufCheckliste);
        // The start-run protocol comes from a view-model helper, while the checklist before it and
        // the reconciliation after it come from FunkbrueckeFeldtestBeta. In each case only the
        // predecessor is passed in.
        var feldversuchStartlaufProtokoll = ErzeugeFeldtestBetaFeldversuchStartlaufProtokoll(
            feldversuchStartlaufCheckliste);
        var feldversuchStartlaufProtokollAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufProtokollBerichtAbschnitt(
            feldversuchStartlaufProtokoll);
        var feldversuchStartlaufNachweisabgleich = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufNachweisabgleich(
            feldversuchStartlaufProtokoll);
        var feldversuchStartlaufNachweisabgleichAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufNachweisabgleichBerichtAbschnitt(
            feldversuchStartlaufNachweisabgleich);
        var feldversuchStartlaufAbgabeauftrag = ErzeugeFeldtestBetaFeldversuchStartlaufAbgabeauftrag(
            feldversuchStartlaufNachweisabgleich);
        var feldversuchStartlaufAbgabeauftragAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufAbgabeauftragBerichtAbschnitt(
            feldversuchStartlaufAbgabeauftrag);
        var feldversuchStartlaufRueckmeldeauftrag = ErzeugeFeldtestBetaFeldversuchStartlaufRueckmeldeauftrag(
            feldversuchStartlaufAbgabeauftrag);
        var feldversuchStartlaufRueckmeldeauftragAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufRueckmeldeauftragBerichtAbschnitt(
            feldversuchStartlaufRueckmeldeauftrag);
        var feldversuchStartlaufErfassungsbogen = ErzeugeFeldtestBetaFeldversuchStartlaufErfassungsbogen(
            feldversuchStartlaufRueckmeldeauftrag);
        var feldversuchStartlaufErfassungsbogenAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufErfassungsbogenBerichtAbschnitt(
            feldversuchStartlaufErfassungsbogen);
        var feldversuchStartlaufErfassungspruefung = ErzeugeFeldtestBetaFeldversuchStartlaufErfassungspruefung(
            feldversuchStartlaufErfassungsbogen);
        var feldversuchStartlaufErfassungspruefungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufErfassungspruefungBerichtAbschnitt(
            feldversuchStartlaufErfassungspruefung);
        var feldversuchStartlaufUebernahmehilfe = ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmehilfe(
            feldversuchStartlaufErfassungspruefung);
        var feldversuchStartlaufUebernahmehilfeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufUebernahmehilfeBerichtAbschnitt(
            feldversuchStartlaufUebernahmehilfe);
        var feldversuchStartlaufUebernahmepruefung = ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmepruefung(
            feldversuchStartlaufUebernahmehilfe);
        var feldversuchStartlaufUebernahmepruefungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufUebernahmepruefungBerichtAbschnitt(
            feldversuchStartlaufUebernahmepruefung);
        var feldversuchStartlaufUebernahmeauftrag = ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmeauftrag(
            feldversuchStartlaufUebernahmepruefung);
        var feldversuchStartlaufUebernahmeauftragAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufUebernahmeauftragBerichtAbschnitt(
            feldversuchStartlaufUebernahmeauftrag);
        var feldversuchStartlaufUebernahmerueckmeldung = ErzeugeFeldtestBetaFeldversuchStartlaufUebernahmerueckmeldung(
            feldversuchStartlaufUebernahmeauftrag);
        var feldversuchStartlaufUebernahmerueckmeldungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufUebernahmerueckmeldungBerichtAbschnitt(
            feldversuchStartlaufUebernahmerueckmeldung);
        var feldversuchStartlaufFolgefreigabe = ErzeugeFeldtestBetaFeldversuchStartlaufFolgefreigabe(
            feldversuchStartlaufUebernahmerueckmeldung);
        var feldversuchStartlaufFolgefreigabeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgefreigabeBerichtAbschnitt(
            feldversuchStartlaufFolgefreigabe);
        // The follow-up run walks through start order, listening window, transmit release,
        // transmit record, post-run record, closing decision and rework. Here they form a single
        // line in which each step takes only the one before. In the first run, the corresponding
        // records each combine several inputs.
        var feldversuchStartlaufFolgelaufStartauftrag = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufStartauftrag(
            feldversuchStartlaufFolgefreigabe);
        var feldversuchStartlaufFolgelaufStartauftragAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufStartauftragBerichtAbschnitt(
            feldversuchStartlaufFolgelaufStartauftrag);
        var feldversuchStartlaufFolgelaufHorchfensterbeleg = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg(
            feldversuchStartlaufFolgelaufStartauftrag);
        var feldversuchStartlaufFolgelaufHorchfensterbelegAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufHorchfensterbelegBerichtAbschnitt(
            feldversuchStartlaufFolgelaufHorchfensterbeleg);
        var feldversuchStartlaufFolgelaufSendefreigabe = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabe(
            feldversuchStartlaufFolgelaufHorchfensterbeleg);
        var feldversuchStartlaufFolgelaufSendefreigabeAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufSendefreigabeBerichtAbschnitt(
            feldversuchStartlaufFolgelaufSendefreigabe);
        var feldversuchStartlaufFolgelaufSendebeleg = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufSendebeleg(
            feldversuchStartlaufFolgelaufSendefreigabe);
        var feldversuchStartlaufFolgelaufSendebelegAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufSendebelegBerichtAbschnitt(
            feldversuchStartlaufFolgelaufSendebeleg);
        var feldversuchStartlaufFolgelaufNachlaufbeleg = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbeleg(
            feldversuchStartlaufFolgelaufSendebeleg);
        var feldversuchStartlaufFolgelaufNachlaufbelegAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufNachlaufbelegBerichtAbschnitt(
            feldversuchStartlaufFolgelaufNachlaufbeleg);
        var feldversuchStartlaufFolgelaufAbschlussentscheidung = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung(
            feldversuchStartlaufFolgelaufNachlaufbeleg);
        var feldversuchStartlaufFolgelaufAbschlussentscheidungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufAbschlussentscheidungBerichtAbschnitt(
            feldversuchStartlaufFolgelaufAbschlussentscheidung);
        var feldversuchStartlaufFolgelaufAbschlussnacharbeit = ErzeugeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit(
            feldversuchStartlaufFolgelaufAbschlussentscheidung);
        var feldversuchStartlaufFolgelaufAbschlussnacharbeitAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeFeldversuchStartlaufFolgelaufAbschlussnacharbeitBerichtAbschnitt(
            feldversuchStartlaufFolgelaufAbschlussnacharbeit);
        // Enumerable.Append is lazy, so nothing is gathered until ToArray. The array keeps the
        // incoming sections first, then the new ones in exactly this order, which mirrors the
        // creation order above and becomes the report's section order. A new stage must be added
        // both above and here, or its section is silently left out. Materialising once lets the
        // status reduction and the stored report share one array.
        var abschnitte = bericht.Abschnitte.Append(startprotokollAbschnitt)
                                   .Append(startfreigabeAbschnitt)
                                   .Append(ablaufAbschnitt)
                                   .Append(praxisstartprotokollAbschnitt)
                                   .Append(echterVersuchAbschnitt)
                                   .Append(nachversuchAbschnitt)
                                   .Append(versuchslaufkarteAbschnitt)
                                   .Append(folgebelegeAbschnitt)
                                   .Append(startreihenfolgeAbschnitt)
                                   .Append(durchfuehrungsplanAbschnitt)
                                   .Append(feldlaufBegleitungAbschnitt)
                                   .Append(feldlaufErfassungAbschnitt)
                                   .Append(feldlaufNachversuchAktualisierungAbschnitt)
                                   .Append(nachversuchRuecklaufAbschnitt)
                                   .Append(fb2MessvorbereitungAbschnitt)
                                   .Append(fb2MessruecklaufAbschnitt)
                                   .Append(fb2LaborampelAbschnitt)
                                   .Append(fb2FeldlaufStartpruefungAbschnitt)
                                   .Append(fb2StartprotokollKopplungAbschnitt)
                                   .Append(fb2MvpStartentscheidungAbschnitt)
                                   .Append(fb2MvpAudioPttPruefungAbschnitt)
                                   .Append(fb2MvpAudioAusgabepfadAbschnitt)
                                   .Append(fb2MvpTestaudioVorbereitungAbschnitt)
                                   .Append(fb2MvpAudioLoopbackAbschnitt)
                                   .Append(fb2MvpSamplepufferAbschnitt)
                                   .Append(fb2MvpRxLaborereignisAbschnitt)
                                   .Append(fb2MvpArtefaktbelegAbschnitt)
                                   .Append(fb2MvpArtefaktSpeicherAbschnitt)
                                   .Append(fb2MvpArtefaktPruefungAbschnitt)
                                   .Append(fb2MvpTestlaufFuehrungAbschnitt)
                                   .Append(fb2MvpLauffaehigkeitsplanAbschnitt)
                                   .Append(fb2MvpEinzeltestFreigabeAbschnitt)
                                   .Append(fb2MvpAudioTestausgabeVorbereitungAbschnitt)
                                   .Append(fb2MvpLokaleAudioausgabeAbschnitt)
                                   .Append(fb2MvpGeraeteLoopbackErfassungAbschnitt)
                                   .Append(fb2MvpRxErkennungLoopbackAbschnitt)
                                   .Append(fb2MvpLauffaehigkeitsampelAbschnitt)
                                   .Append(fb2MvpTestlaufDiagnoseAbschnitt)
                                   .Append(fb2MvpAudioeingangErfassungAbschnitt)
                                   .Append(fb2MvpCaptureRxKopplungAbschnitt)
                                   .Append(fb2MvpLoopbackArtefaktAbschnitt)
                                   .Append(fb2MvpGefuehrterTestlaufAbschnitt)
                                   .Append(fb2MvpGeraetepruefungVorbereitungAbschnitt)
                                   .Append(fb2MvpFunknaeheVorbereitungAbschnitt)
                                   .Append(fb2MvpCaptureMesslaufAbschnitt)
                                   .Append(fb2MvpCaptureWavSpeicherungAbschnitt)
                                   .Append(fb2MvpCaptureWavRxAuswertungAbschnitt)
                                   .Append(fb2MvpCaptureSollIstVergleichAbschnitt)
                                   .Append(fb2MvpFt991aGeraetecheckAbschnitt)
                                   .Append(fb2MvpGeraeteTrockenlaufAbschnitt)
                                   .Append(fb2MvpFunknaeheEntscheidungAbschnitt)
                                   .Append(fb2MvpZweiStationenTestvorbereitungAbschnitt)
                                   .Append(fb2MvpZweiStationenEinzelschrittTestauftragAbschnitt)
                                   .Append(fb2MvpZweiStationenHarteTestTxFreigabeAbschnitt)
                                   .Append(fb2MvpFeldtestStartRollencheckAbschnitt)
                                   .Append(fb2MvpZweiStationenPassiveTestTxBeobachtungAbschnitt)
                                   .Append(fb2MvpZweiStationenAckNackAuftragsbindungAbschnitt)
                                   .Append(fb2MvpRundlaufAuftragsbindungAbschnitt)
                                   .Append(fb2MvpTrockenlaufProtokollHistorieAbschnitt)
                                   .Append(fb2MvpQsoProtokollHistorieAbschnitt)
                                   .Append(fb2MvpFeldtestAbnahmeAbschnitt)
                                   .Append(fb2MvpFeldtestAbnahmeProtokollHistorieAbschnitt)
                                   .Append(fb2MvpFeldtestAbnahmeProtokollPrueffaelleAbschnitt)
                                   .Append(feldlaufAbhakplanAbschnitt)
                                   .Append(feldlaufNachweisVorbereitungAbschnitt)
                                   .Append(feldlaufNachweisAbgleichAbschnitt)
                                   .Append(feldlaufStartauftragAbschnitt)
                                   .Append(feldlaufHorchfensterbelegAbschnitt)
                                   .Append(feldlaufSendebelegAbschnitt)
                                   .Append(feldlaufNachlaufbelegAbschnitt)
                                   .Append(feldlaufAbschlussentscheidungAbschnitt)
                                   .Append(feldlaufAbschlussNacharbeitAbschnitt)
                                   .Append(feldlaufAbschlussprotokollAbschnitt)
                                   .Append(feldlaufPraxisprotokollAbschnitt)
                                   .Append(feldlaufLiveBedienmaskeAbschnitt)
                                   .Append(feldlaufLiveErfassungsbogenAbschnitt)
                                   .Append(feldlaufLiveRueckfuehrungAbschnitt)
                                   .Append(feldlaufLiveUebernahmeAbschnitt)
                                   .Append(feldlaufLiveSpeicherpruefungAbschnitt)
                                   .Append(feldlaufLiveAbschlussabgleichAbschnitt)
                                   .Append(feldlaufLiveNachversuchauftragAbschnitt)
                                   .Append(feldlaufLiveNachversuchAbhaklisteAbschnitt)
                                   .Append(feldlaufLiveNachversuchAbschlussnachpruefungAbschnitt)
                                   .Append(feldversuchStartlaufPaketAbschnitt)
                                   .Append(feldversuchStartlaufChecklisteAbschnitt)
                                   .Append(feldversuchStartlaufProtokollAbschnitt)
                                   .Append(feldversuchStartlaufNachweisabgleichAbschnitt)
                                   .Append(feldversuchStartlaufAbgabeauftragAbschnitt)
                                   .Append(feldversuchStartlaufRueckmeldeauftragAbschnitt)
                                   .Append(feldversuchStartlaufErfassungsbogenAbschnitt)
                                   .Append(feldversuchStartlaufErfassungspruefungAbschnitt)
                                   .Append(feldversuchStartlaufUebernahmehilfeAbschnitt)
                                   .Append(feldversuchStartlaufUebernahmepruefungAbschnitt)
                                   .Append(feldversuchStartlaufUebernahmeauftragAbschnitt)
                                   .Append(feldversuchStartlaufUebernahmerueckmeldungAbschnitt)
                                   .Append(feldversuchStartlaufFolgefreigabeAbschnitt)
                                   .Append(feldversuchStartlaufFolgelaufStartauftragAbschnitt)
                                   .Append(feldversuchStartlaufFolgelaufHorchfensterbelegAbschnitt)
                                   .Append(feldversuchStartlaufFolgelaufSendefreigabeAbschnitt)
                                   .Append(feldversuchStartlaufFolgelaufSendebelegAbschnitt)
                                   .Append(feldversuchStartlaufFolgelaufNachlaufbelegAbschnitt)
                                   .Append(feldversuchStartlaufFolgelaufAbschlussentscheidungAbschnitt)
                                   .Append(feldversuchStartlaufFolgelaufAbschlussnacharbeitAbschnitt)
                                   .ToArray();
        // The reduction covers every section's Status, including sections already on the incoming
        // report, plus the incoming Gesamtstatus, through StrengsterFeldtestStatus. The result is
        // compared below with "OK" using string equality, which is ordinal and case-sensitive. For
        // example, a result of "ok" keeps the incoming NaechsteAktion instead of taking the start
        // release's.
        var gesamtstatus = StrengsterFeldtestStatus(
            abschnitte.Select(a => a.Status).Append(bericht.Gesamtstatus));

        // Only Gesamtstatus, Zusammenfassung, NaechsteAktion and Abschnitte are replaced; every
        // other property carries over from the incoming report. The summary is the old text plus a
        // space, followed by "label value; " entries and a final period. Two flags are rendered as
        // words, and several entries read Status from sections instead of stages. The two-station
        // single-step order, hard TX release, role check and passive observation affect the status
        // but are not named in this text.
        return bericht with
        {
            Gesamtstatus = gesamtstatus,
            Zusammenfassung =
                $"{bericht.Zusammenfassung} " +
                $"Startprotokoll: {startprotokoll.Freigabe}; " +
                $"Feldversuchsstart {(startfreigabe.StartFreigegeben ? "freigegeben" : "noch offen")}; " +
                $"Vorstart im Ablauf {ablauf.Status}; " +
                $"Praxisstart {praxisstartprotokoll.Freigabe}; " +
                $"echter Versuch {echterVersuch.Freigabe}; " +
                $"Nachversuch {(nachversuch.VersuchBestanden ? "bestanden" : "offen")}; " +
                $"Laufkarte {versuchslaufkarte.Status}; " +
                $"Folgebelege {folgebelege.Status}; " +
                $"Startreihenfolge {startreihenfolge.Status}; " +
                $"Durchführungsplan {durchfuehrungsplan.Status}; " +
                $"Feldlauf-Begleitung {feldlaufBegleitung.Status}; " +
                $"Feldlauf-Erfassung {feldlaufErfassung.Status}; " +
                $"Feldlauf-Nachversuch {feldlaufNachversuchAktualisierung.Status}; " +
                $"Nachversuch-Rücklauf {nachversuchRuecklauf.Status}; " +
                $"FB2-Messvorbereitung {fb2Messvorbereitung.Status}; " +
                $"FB2-Messrücklauf {fb2Messruecklauf.Status}; " +
                $"FB2-Laborampel {fb2Laborampel.Status}; " +
                $"FB2-Feldlauf-Startprüfung {fb2FeldlaufStartpruefung.Status}; " +
                $"FB2-Startprotokoll-Ergänzung {fb2StartprotokollKopplung.Status}; " +
                $"FB2-MVP-Startentscheidung {fb2MvpStartentscheidung.Status}; " +
                $"FB2-MVP-Audio-/PTT-Prüfung {fb2MvpAudioPttPruefung.Status}; " +
                $"FB2-MVP-Audio-Ausgabepfad {fb2MvpAudioAusgabepfad.Status}; " +
                $"FB2-MVP-Testaudio-Vorbereitung {fb2MvpTestaudioVorbereitung.Status}; " +
                $"FB2-MVP-Audioton/Loopback {fb2MvpAudioLoopback.Status}; " +
                $"FB2-MVP-Samplepuffer/RX-Rücklauf {fb2MvpSamplepuffer.Status}; " +
                $"FB2-MVP-RX-Laborereignis {fb2MvpRxLaborereignis.Status}; " +
                $"FB2-MVP-Artefaktbeleg {fb2MvpArtefaktbeleg.Status}; " +
                $"FB2-MVP-Artefaktspeicher {fb2MvpArtefaktSpeicherAbschnitt.Status}; " +
                $"FB2-MVP-Artefaktprüfung {fb2MvpArtefaktPruefungAbschnitt.Status}; " +
                $"FB2-MVP-Testlauf-Führung {fb2MvpTestlaufFuehrung.Status}; " +
                $"FB2-MVP-Lauffähigkeitsplan {fb2MvpLauffaehigkeitsplan.Status}; " +
                $"FB2-MVP-Einzeltest {fb2MvpEinzeltestFreigabe.Status}; " +
                $"FB2-MVP-Testausgabe {fb2MvpAudioTestausgabeVorbereitung.Status}; " +
                $"FB2-MVP-Lokalausgabe {fb2MvpLokaleAudioausgabe.Status}; " +
                $"FB2-MVP-Loopback {fb2MvpGeraeteLoopbackErfassung.Status}; " +
                $"FB2-MVP-RX-Erkennung {fb2MvpRxErkennungLoopback.Status}; " +
                $"FB2-MVP-Ampel {fb2MvpLauffaehigkeitsampel.Status}; " +
                $"FB2-MVP-Testlaufdiagnose {fb2MvpTestlaufDiagnose.Status}; " +
                $"FB2-MVP-Audioeingang {fb2MvpAudioeingangErfassung.Status}; " +
                $"FB2-MVP-Capture-RX {fb2MvpCaptureRxKopplung.Status}; " +
                $"FB2-MVP-Loopback-Artefakt {fb2MvpLoopbackArtefakt.Status}; " +
                $"FB2-MVP-Geführter Testlauf {fb2MvpGefuehrterTestlauf.Status}; " +
                $"FB2-MVP-Geräteprüfung {fb2MvpGeraetepruefungVorbereitung.Status}; " +
                $"FB2-MVP-Funknähe {fb2MvpFunknaeheVorbereitung.Status}; " +
                $"FB2-MVP-Funknähe-Entscheidung {fb2MvpFunknaeheEntscheidung.Status}; " +
                $"FB2-MVP-Zwei-Stationen-Test {fb2MvpZweiStationenTestvorbereitung.Status}; " +
                $"FB2-MVP-ACK/NACK-Auftrag {fb2MvpZweiStationenAckNackAuftragsbindung.Status}; " +
                $"FB2-MVP-Rundlauf-Auftrag {fb2MvpRundlaufAuftragsbindungAbschnitt.Status}; " +
                $"FB2-MVP-Trockenlauf-Protokolle {fb2MvpTrockenlaufProtokollHistorieAbschnitt.Status}; " +
                $"FB2-MVP-QSO-Protokolle {fb2MvpQsoProtokollHistorieAbschnitt.Status}; " +
                $"FB2-MVP-Feldtest-Abnahme {fb2MvpFeldtestAbnahmeAbschnitt.Status}; " +
                $"FB2-MVP-Abnahme-Protokolle {fb2MvpFeldtestAbnahmeProtokollHistorieAbschnitt.Status}; " +
                $"FB2-MVP-Abnahme-Prüffälle {fb2MvpFeldtestAbnahmeProtokollPrueffaelleAbschnitt.Status}; " +
                $"Feldlauf-Abhakplan {feldlaufAbhakplan.Status}; " +
                $"Feldlauf-Nachweisvorbereitung {feldlaufNachweisVorbereitung.Status}; " +
                $"Feldlauf-Nachweisabgleich {feldlaufNachweisAbgleich.Status}; " +
                $"Feldlauf-Startauftrag {feldlaufStartauftrag.Status}; " +
                $"Feldlauf-Horchfensterbeleg {feldlaufHorchfensterbeleg.Status}; " +
                $"Feldlauf-Sendebeleg {feldlaufSendebeleg.Status}; " +
                $"Feldlauf-Nachlaufbeleg {feldlaufNachlaufbeleg.Status}; " +
                $"Feldlauf-Abschlussentscheidung {feldlaufAbschlussentscheidung.Status}; " +
                $"Feldlauf-Abschlussnacharbeit {feldlaufAbschlussNacharbeit.Status}; " +
                $"Feldlauf-Abschlussprotokoll {feldlaufAbschlussprotokoll.Status}; " +
                $"Feldlauf-Praxisprotokoll {feldlaufPraxisprotokoll.Status}; " +
                $"Feldlauf-Live-Bedienmaske {feldlaufLiveBedienmaske.Status}; " +
                $"Feldlauf-Live-Erfassungsbogen {feldlaufLiveErfassungsbogen.Status}; " +
                $"Feldlauf-Live-Rückführung {feldlaufLiveRueckfuehrung.Status}; " +
                $"Feldlauf-Live-Übernahme {feldlaufLiveUebernahme.Status}; " +
                $"Feldlauf-Live-Speicherprüfung {feldlaufLiveSpeicherpruefung.Status}; " +
                $"Feldlauf-Live-Abschlussabgleich {feldlaufLiveAbschlussabgleich.Status}; " +
                $"Feldlauf-Live-Nachversuchauftrag {feldlaufLiveNachversuchauftrag.Status}; " +
                $"Feldlauf-Live-Nachversuch-Abhakliste {feldlaufLiveNachversuchAbhakliste.Status}; " +
                $"Feldlauf-Live-Nachversuch-Abschlussnachprüfung {feldlaufLiveNachversuchAbschlussnachpruefung.Status}; " +
                $"Startlauf-Paket {feldversuchStartlaufPaket.Status}; " +
                $"Startlauf-Checkliste {feldversuchStartlaufCheckliste.Status}; " +
                $"Startlauf-Protokoll {feldversuchStartlaufProtokoll.Status}; " +
                $"Startlauf-Nachweisabgleich {feldversuchStartlaufNachweisabgleich.Status}; " +
                $"Startlauf-Abgabeauftrag {feldversuchStartlaufAbgabeauftrag.Status}; " +
                $"Startlauf-Rückmeldung {feldversuchStartlaufRueckmeldeauftrag.Status}; " +
                $"Startlauf-Erfassungsbogen {feldversuchStartlaufErfassungsbogen.Status}; " +
                $"Startlauf-Erfassungsprüfung {feldversuchStartlaufErfassungspruefung.Status}; " +
                $"Startlauf-Übernahmehilfe {feldversuchStartlaufUebernahmehilfe.Status}; " +
                $"Startlauf-Übernahmeprüfung {feldversuchStartlaufUebernahmepruefung.Status}; " +
                $"Startlauf-Übernahmeauftrag {feldversuchStartlaufUebernahmeauftrag.Status}; " +
                $"Startlauf-Übernahmerückmeldung {feldversuchStartlaufUebernahmerueckmeldung.Status}; " +
                $"Startlauf-Folgefreigabe {feldversuchStartlaufFolgefreigabe.Status}; " +
                $"Startlauf-Folgelauf-Startauftrag {feldversuchStartlaufFolgelaufStartauftrag.Status}; " +
                $"Startlauf-Folgelauf-Horchfensterbeleg {feldversuchStartlaufFolgelaufHorchfensterbeleg.Status}; " +
                $"Startlauf-Folgelauf-Sendefreigabe {feldversuchStartlaufFolgelaufSendefreigabe.Status}; " +
                $"Startlauf-Folgelauf-Sendebeleg {feldversuchStartlaufFolgelaufSendebeleg.Status}; " +
                $"Startlauf-Folgelauf-Nachlaufbeleg {feldversuchStartlaufFolgelaufNachlaufbeleg.Status}; " +
                $"Startlauf-Folgelauf-Abschlussentscheidung {feldversuchStartlaufFolgelaufAbschlussentscheidung.Status}; " +
                $"Startlauf-Folgelauf-Abschlussnacharbeit {feldversuchStartlaufFolgelaufAbschlussnacharbeit.Status}.",
            NaechsteAktion = gesamtstatus == "OK" ? startfreigabe.NaechsteAktion : bericht.NaechsteAktion,
            Abschnitte = abschnitte
        };
    }
}
