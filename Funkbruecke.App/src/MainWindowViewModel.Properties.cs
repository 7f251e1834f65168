/*
 * Holds the backing state of the main window's view model and the partial change hooks that
 * CommunityToolkit's generated property setters call after an observable property takes a new
 * value. Most hooks recompute derived status by calling shared refresh methods, so one input
 * change can refresh the send clearance, the QSO flow, the FB2 operating clearance and the
 * two-station TX check in a fixed order. Some numeric hooks clamp their value by assigning the
 * property again. Audio gain, AGC and the ARQ settings are pushed straight into the audio service
 * and the ARQ send window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private string _frequenzEingabe = "14.110 MHz";
    /// <summary>
    /// Thread-safe FIFO of 16-bit audio samples, so samples can be enqueued and dequeued from
    /// different threads without an extra lock.
    /// </summary>
    private readonly ConcurrentQueue<short> _audioPuffer = new();
    private byte[] _txAudioPcm = Array.Empty<byte>();
    private int _wasserfallZeile;
    private int _wasserfallGeometrieBreite = 100;
    private int _wasserfallMarkBin;
    /// <summary>
    /// Computed with the same frequency-to-bin helper that OnSpaceFrequenzHzChanged uses, so the
    /// initial space marker matches a space frequency of 1700 Hz.
    /// </summary>
    private int _wasserfallSpaceBin = FrequenzZuWasserfallBin(1700);
    private string _txFrame = string.Empty;
    private string _rxRahmenEingabe = string.Empty;
    private readonly ReedSolomonSchichtDienst _reedSolomonDienst = new();
    private string _audioProfilVorlagenQuelle = "nicht erkennbar";
    private DateTimeOffset? _audioProfilVorlagenQuelleGeprueftAm;
    private string _audioProfilVorlagenQuelleAenderungsstatus = "Quelle noch nicht geprüft";
    private int _audioModusVorlagenQuellenFortschritt;
    private int _audioModusVorlagenQuellenGesamtanzahl;
    private int _audioModusVorlagenQuellenAngewendetAnzahl;
    private int _audioModusVorlagenQuellenUnveraendertAnzahl;
    private int _audioModusVorlagenQuellenFehlendAnzahl;
    private string _audioModusVorlagenQuellenFortschrittStatus = "Vorlagen-Sammelabgleich noch nicht geprüft";
    /// <summary>
    /// Resolved once by a static helper when the view model is constructed, before any hook runs.
    /// </summary>
    private string _projektPfad = ErmittleDatenOrdner();
    private string _zuletztExportierterFeldtestBerichtPfad = string.Empty;
    private string _zuletztExportierteFeldtestJsonAnalyzePfad = string.Empty;
    private string _zuletztExportierteFeldtestBerichtDateien = string.Empty;
    private string _zuletztExportierteFeldtestBerichtSha256 = string.Empty;
    private DateTimeOffset? _zuletztExportierteFeldtestBerichtErstelltAm;
    private string _feldtestBetaStartprotokollProtokollPfad = string.Empty;
    private string _feldtestBetaStartprotokollProtokollDateien = string.Empty;
    private string _feldtestBetaStartprotokollProtokollSha256 = string.Empty;
    private string _feldtestBetaStartprotokollAenderungsstatus = "Startprotokoll wurde noch nicht gegen den aktuellen Projektstand bestätigt.";
    private string _feldtestBetaOffeneFeldtestdatenFilterTyp = "Alle";
    private string _feldtestBetaOffeneFeldtestdatenFilterGrund = "Alle";
    private string _feldtestBetaOffeneFeldtestdatenFilterObjekt = "Alle";
    private bool _feldtestBetaOffeneFeldtestdatenFilterInternAktualisierung;
    private string _fb2MvpZweiStationenGegenstation = "keine";
    /// <summary>
    /// The sequence number, the observation window in seconds and the abort-rule text are
    /// independent fields, so changing the 60-second window does not rewrite the 60 seconds quoted
    /// in the rule text.
    /// </summary>
    private int _fb2MvpZweiStationenEinzelschrittSequenznummer = 1;
    private int _fb2MvpZweiStationenEinzelschrittBeobachtungsfensterSekunden = 60;
    private string _fb2MvpZweiStationenEinzelschrittAbbruchregel = "nach 60 Sekunden ohne ACK wird die produktive Annahme nachweislich fehlgeschlagen eingetragen";
    private string _tonausgabeStatus = "Testton noch nicht gesendet";
    private string _fb2ToolchainStatus = "Testton noch nicht vorbereitet";
    private string _fb2ToolchainModul = "modulation/fb2_fsk_modem.c";
    private string _feldteamTeilnehmer = "noch nicht eingetragen";
    private string _feldteamRollen = "noch nicht eingetragen";
    private string _feldteamVereinbarteUhrzeit = "noch nicht eingetragen";
    private string _feldteamStandort = "noch nicht eingetragen";
    private string _feldteamAntenne = "noch nicht eingetragen";
    private string _feldteamStationsart = "noch nicht eingetragen";
    private string _feldteamAusrichtung = "noch nicht eingetragen";
    private string _feldteamTestfreigabe = "noch nicht eingetragen";
    private string _feldteamNotizen = "noch nicht eingetragen";
    private string _feldteamTeilnehmerBestaetigung = string.Empty;
    private string _feldteamBerichtMachbarkeit = "noch nicht beurteilt";
    private string _feldteamBerichtAbbruchgrund = "noch kein Abbruch";
    private string _feldteamBerichtProtokollpfad = "noch kein Feldtest-Protokollpfad";
    private string _feldtestBerichtEntwurfAlteProjektsignatur = string.Empty;
    private string _feldtestBerichtEntwurfAlterFeldteamzustand = string.Empty;
    private string _feldtestExportUebersichtAlteSignatur = string.Empty;
    private bool _feldtestExportUebersichtMarkierungAktiv;
    private bool _tonausgabePttGesetzt;
    private DateTimeOffset? _letzterAudioerfolgAm;
    /// <summary>
    /// Initial station profile with SSID 10 and empty TRX, antenna, locator and QTH descriptions.
    /// </summary>
    private StationsprofilDaten _stationsprofil = new(
        Rufzeichen: "DEIN-CALL",
        Ssid: 10,
        OperatorName: "Operator",
        TrxBeschreibung: string.Empty,
        AntenneBeschreibung: string.Empty,
        Locator: string.Empty,
        Qth: string.Empty);
    /// <summary>
    /// The standard multi-station cases of the field-test protocol, rated without any stored
    /// result, so every case starts open.
    /// </summary>
    private readonly ObservableCollection<FeldtestMehrstationsFallZeile> _feldtestMehrstationsFaelle = new(
        FunkbrueckeFeldtestKurzstart.BewerteMehrstationsTestfaelle(FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle(), [])
            .Select(bewertung => new FeldtestMehrstationsFallZeile(bewertung)));
    private readonly ObservableCollection<AnwendungsprotokollZeile> _anwendungsprotokoll = new();
    /// <summary>
    /// Dedicated lock object kept beside the application log collection; ObservableCollection
    /// itself does not synchronize concurrent access.
    /// </summary>
    private readonly object _anwendungsprotokollSperre = new();
    private readonly ObservableCollection<Fb2MvpTrockenlaufProtokollZeile> _fb2MvpTrockenlaufProtokolle = new();
    private readonly ObservableCollection<MeshAusgangskorbZeile> _meshAusgangskorbZeilen = new();
    private readonly ObservableCollection<string> _meshAusgangskorbPraxisverlauf = new();
    /// <summary>
    /// Separate lock for the mesh outbox history, independent of the application log lock.
    /// </summary>
    private readonly object _meshAusgangskorbPraxisverlaufSperre = new();
    private readonly ObservableCollection<FeldtestBerichtEntwurfZeitachsenZeile> _feldtestBerichtEntwurfZeitachse = new();
    private readonly ObservableCollection<string> _feldtestBerichtEntwurfVorschau = new();
    /// <summary>
    /// Plain List rather than ObservableCollection, so adding hardware test entries raises no
    /// collection-change notifications.
    /// </summary>
    private readonly List<HardwareTestProtokollZeile> _hardwareTestProtokolle = new();
    private readonly ObservableCollection<FeldtestArchivZeile> _feldtestArchivZeilen = new();
    private short _lastSample;
    private double _signalRms;

    /// <summary>
    /// Runs on every PTT toggle and refreshes the QSO flow, the send clearance, the FB2 operating
    /// clearance and the two-station TX check in that order.
    /// </summary>
    partial void OnPttAktivChanged(bool value)
    {
        PttBeschriftung = value ? "PTT aktiv" : "PTT bereit";
        // Three-way status: while transmitting it names the watchdog; otherwise it shows port and
        // baud rate, worded as connected or only ready depending on CatVerbunden.
        CatStatus = value
            ? "TX aktiv: Watchdog überwacht maximale Sendezeit"
            : CatVerbunden
                ? $"CAT verbunden: {AusgewaehlterCatPort} mit {AusgewaehlteBaudrate} Baud"
                : $"CAT bereit: {AusgewaehlterCatPort} mit {AusgewaehlteBaudrate} Baud";
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    /// <summary>
    /// Like the frequency, power, power-limit, warning and audio-profile hooks below, a busy CAT
    /// link only feeds into the send clearance and touches no other state.
    /// </summary>
    partial void OnCatBeschaeftigtChanged(bool value)
    {
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnFrequenzEingabeChanged(string value)
    {
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnFrequenzAnzeigeChanged(string value)
    {
        // Mirrors the displayed rig frequency into the FB2 RX field through the normalizer,
        // passing the manually entered frequency and a fixed text as its further arguments, then
        // re-evaluates the send clearance.
        Fb2RxFeldFrequenz = NormalisiereFb2RxFeldtext(value, FrequenzEingabe, "unbekannt");
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnBetriebsartAnzeigeChanged(string value)
    {
        Fb2RxFeldBetriebsart = NormalisiereFb2RxFeldtext(value, "unbekannt", "unbekannt");
    }

    partial void OnSendeleistungWattChanged(int value)
    {
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnMaximaleProfilLeistungWattChanged(int value)
    {
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnPttSperreBeiWarnungChanged(bool value)
    {
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnFrequenzwarnungAktivChanged(bool value)
    {
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnAudioProfilPruefungAktivChanged(bool value)
    {
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnSendeTextChanged(string value)
    {
        // Changing the send text refreshes the mode plan preview, the QSO flow and the main flow,
        // but not the send clearance.
        AktualisiereEinfachModusPlanVorschau();
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachHauptfluss();
    }

    partial void OnEinfachFb2ModuswahlChanged(string value)
    {
        // Passes null to the status refresh, then rebuilds the mode plan preview for the newly
        // chosen FB2 mode.
        AktualisiereEinfachFb2ModuswahlStatus(null);
        AktualisiereEinfachModusPlanVorschau();
    }

    partial void OnSendemotorLaeuftChanged(bool value)
    {
        AktualisiereEinfachSendefreigabe();
    }

    partial void OnSendemotorEchtePttFreigegebenChanged(bool value)
    {
        // Only the status text and the clearance checks change here; enabling real PTT itself
        // happens through the property value.
        PttFreigabeStatus = value
            ? "Echte CAT-PTT ist für den Sendemotor freigegeben. Bitte Dummy-Load, Frequenz und Leistung bewusst prüfen."
            : "Sendemotor-PTT ist sicher simuliert. Echte CAT-PTT muss bewusst freigegeben werden.";
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnLiveZweiFskRxAktivChanged(bool value)
    {
        // Every start or stop discards buffered live samples and the remembered last frame, so
        // nothing received before the toggle carries over.
        _liveRxSamples.Clear();
        _letzterLiveRxRahmen = string.Empty;
        DemodulatorStatus = value
            ? "Live-RX aktiv: FB1-2-FSK wird geprüft; FB2-Dauer-RX nutzt denselben Audiopuffer, wenn aktiv."
            : Fb2DauerRxAktiv
                ? "FB1-Live-RX pausiert; FB2-Dauer-RX nutzt weiter den Audiopuffer."
                : "Live-RX pausiert.";
        AktualisiereEinfachRxLage();
        AktualisiereEinfachHauptfluss();
        AktualisiereFb2LiveRxPraxisstatus("FB1-Live-RX geändert", null);
    }

    partial void OnModemBaudrateChanged(int value)
    {
        // Clamps to 25..300 by assigning the property again; for 1200 the setter stores 300 and
        // re-enters this hook, whose own assignment of 300 is equal and raises nothing, so the
        // parameter status is refreshed twice, once in each call.
        ModemBaudrate = Math.Clamp(value, 25, 300);
        SetzeDemodulatorParameterStatus();
    }

    partial void OnMarkFrequenzHzChanged(double value)
    {
        // Keeps the waterfall mark marker in step with the mark frequency through the same bin
        // conversion used for the initial space bin.
        WasserfallMarkBin = FrequenzZuWasserfallBin(value);
        SetzeDemodulatorParameterStatus();
    }

    partial void OnSpaceFrequenzHzChanged(double value)
    {
        WasserfallSpaceBin = FrequenzZuWasserfallBin(value);
        SetzeDemodulatorParameterStatus();
    }

    partial void OnRxFrequenzSuchbereichHzChanged(double value)
    {
        // Search range is held within 0..200 Hz by the same re-assignment pattern as the baud
        // rate.
        RxFrequenzSuchbereichHz = Math.Clamp(value, 0d, 200d);
        SetzeDemodulatorParameterStatus();
    }

    partial void OnRxFrequenzSuchschrittHzChanged(double value)
    {
        // Search step is held within 5..100 Hz; the lower bound of 5 keeps the step above zero.
        RxFrequenzSuchschrittHz = Math.Clamp(value, 5d, 100d);
        SetzeDemodulatorParameterStatus();
    }

    partial void OnAudioEingangAktivChanged(bool value)
    {
        // Audio input on/off reaches every flow: RX situation, QSO flow, main flow, send
        // clearance, FB2 clearance and the two-station check.
        AktualisiereEinfachRxLage();
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachHauptfluss();
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnAusgewaehlterAudioEingangChanged(AudioGeraet? value)
    {
        // Unlike the output device below, changing the input device does not re-evaluate the
        // simple send clearance.
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnAusgewaehlterAudioAusgangChanged(AudioGeraet? value)
    {
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnAudioGainChanged(double value)
    {
        // Forwarded to the audio service unchanged, without clamping.
        _audioDienst.Gain = value;
    }

    partial void OnAudioAgcAktivChanged(bool value)
    {
        _audioDienst.AgcAktiv = value;
    }

    /// <summary>
    /// Selecting a multi-station case loads its stored result into the edit fields.
    /// </summary>
    partial void OnAusgewaehlterFeldtestMehrstationsFallChanged(FeldtestMehrstationsFallZeile? value)
    {
        UebernehmeMehrstationsErgebnisInFelder(value);
    }

    partial void OnFeldtestMehrstationsBeobachtungChanged(string value)
    {
        // Each of the four multi-station inputs re-checks the required fields against the
        // currently selected case, which may be null.
        AktualisiereMehrstationsPflichtfeldUebersicht(AusgewaehlterFeldtestMehrstationsFall);
    }

    partial void OnFeldtestMehrstationsNachweisChanged(string value)
    {
        AktualisiereMehrstationsPflichtfeldUebersicht(AusgewaehlterFeldtestMehrstationsFall);
    }

    partial void OnFeldtestMehrstationsAbweichungChanged(string value)
    {
        AktualisiereMehrstationsPflichtfeldUebersicht(AusgewaehlterFeldtestMehrstationsFall);
    }

    partial void OnFeldtestMehrstationsErfolgBestaetigtChanged(bool value)
    {
        AktualisiereMehrstationsPflichtfeldUebersicht(AusgewaehlterFeldtestMehrstationsFall);
    }

    partial void OnArqTimeoutSekundenChanged(int value)
    {
        // Out-of-range values are clamped to 3..60 seconds and the hook returns at once; for 120
        // it assigns 60, the re-entered hook with 60 sets the send window timeout to 60 s and
        // refreshes the ARQ display, so the window is updated only once.
        var begrenzt = Math.Clamp(value, 3, 60);
        if (begrenzt != value)
        {
            ArqTimeoutSekunden = begrenzt;
            return;
        }

        _arqSendefenster.Timeout = TimeSpan.FromSeconds(begrenzt);
        AktualisiereArqAnzeige(null);
    }

    partial void OnArqMaximaleWiederholungenChanged(int value)
    {
        // Same clamp-and-return pattern with 0..10; for 15 the re-entered call with 10 applies the
        // retry limit, and 0 is accepted as a valid value.
        var begrenzt = Math.Clamp(value, 0, 10);
        if (begrenzt != value)
        {
            ArqMaximaleWiederholungen = begrenzt;
            return;
        }

        _arqSendefenster.MaximaleWiederholungen = begrenzt;
        AktualisiereArqAnzeige(null);
    }

    partial void OnArqAutomatischAktivChanged(bool value)
    {
        // Only the status text reacts here; the hook itself schedules no retransmission.
        ArqStatus = value
            ? "ARQ-Automatik aktiv: fällige Wiederholungen werden vorbereitet."
            : "ARQ-Automatik pausiert.";
    }

    partial void OnHardwareTestAudioAusgabeFreigegebenChanged(bool value)
    {
        // The safety rule is set first because the diagnostic entry below reads
        // HardwareTestSicherheitsregel and must get the new text.
        HardwareTestSicherheitsregel = value
            ? "Audioausgabe ist bewusst freigegeben. Vor Testton/2-FSK: VOX aus, PTT aus, Audiopegel niedrig und möglichst Dummy Load verwenden."
            : "Audioausgabe ist gesperrt. Testton und 2-FSK werden erst nach bewusster Freigabe ausgegeben.";
        AktualisiereHardwareTestBewertung(value ? "Audioausgabe bewusst freigegeben." : "Audioausgabe wieder gesperrt.");
        FuegeDiagnoseHinzu("Praxistest", value ? "Audio frei" : "Audio gesperrt", HardwareTestSicherheitsregel);
    }

    partial void OnArchivSuchtextChanged(string value)
    {
        // Each keystroke only schedules a message archive refresh instead of rebuilding it
        // directly.
        PlaneMeldungsarchivAktualisierung("Archivsuche wartet kurz auf weitere Eingabe.");
    }

    partial void OnFeldtestBetaStartprotokollBestaetigtChanged(bool value)
    {
        // Confirming stamps the current local time, and unconfirming clears the stamp, so the time
        // always belongs to the latest confirmation.
        _feldtestBetaStartprotokollBestaetigtAm = value ? DateTimeOffset.Now : null;
        MarkiereFeldtestBetaUebersichtVeraltet("Startprotokoll-Bestätigung geändert.");
        // The overview is first marked outdated, then its throttled refresh is requested.
        AktualisiereFeldtestExportUebersichtGedrosselt();
    }

    partial void OnFb2MvpZweiStationenGegenstationChanged(string value)
    {
        // Every two-station input, from the remote station through the single-step abort rule,
        // funnels into the same attempted TX clearance refresh.
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb2MvpZweiStationenGegenstationBestaetigtChanged(bool value)
    {
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb2MvpZweiStationenTestleitungBestaetigtChanged(bool value)
    {
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb2MvpZweiStationenAbbruchregelBestaetigtChanged(bool value)
    {
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb2MvpZweiStationenEinzelschrittSequenznummerChanged(int value)
    {
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb2MvpZweiStationenEinzelschrittBeobachtungsfensterSekundenChanged(int value)
    {
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb2MvpZweiStationenEinzelschrittAbbruchregelChanged(string value)
    {
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFeldtestBetaOffeneFeldtestdatenNurBlockierendeChanged(bool value)
    {
        AktualisiereFeldtestBetaOffeneFeldtestdatenFilter();
    }

    partial void OnFeldteamTeilnehmerBestaetigungChanged(string value)
    {
        // The draft change status is always updated, but while
        // _feldtestBerichtEntwurfWirdInternAktualisiert is true the throttled export overview
        // refresh is skipped, so fields filled by the draft refresh do not each request an
        // overview refresh.
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
        if (_feldtestBerichtEntwurfWirdInternAktualisiert)
        {
            return;
        }

        AktualisiereFeldtestExportUebersichtGedrosselt();
    }

    partial void OnFeldteamStandortChanged(string value)
    {
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
        if (_feldtestBerichtEntwurfWirdInternAktualisiert)
        {
            return;
        }

        AktualisiereFeldtestExportUebersichtGedrosselt();
    }

    partial void OnFeldteamAntenneChanged(string value)
    {
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
        if (_feldtestBerichtEntwurfWirdInternAktualisiert)
        {
            return;
        }

        AktualisiereFeldtestExportUebersichtGedrosselt();
    }

    partial void OnFeldteamTestfreigabeChanged(string value)
    {
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
        if (_feldtestBerichtEntwurfWirdInternAktualisiert)
        {
            return;
        }

        AktualisiereFeldtestExportUebersichtGedrosselt();
    }

    partial void OnAusgewaehlterFeldtestBerichtEntwurfZeitachsenEintragChanged(FeldtestBerichtEntwurfZeitachsenZeile? value)
    {
        // Clearing the selection leaves the last timeline status text unchanged.
        if (value is null)
        {
            return;
        }

        FeldtestBerichtEntwurfZeitachseStatus = "Zwischenstand ausgewählt: " + value.Anzeige;
    }

    partial void OnFeldtestArchivFilterChanged(string value)
    {
        // Filter and sort changes both rebuild the archive view through the same refresh method.
        AktualisiereFeldtestArchiv();
    }

    partial void OnFeldtestArchivSortierungChanged(string value)
    {
        AktualisiereFeldtestArchiv();
    }

    partial void OnAusgewaehlterFeldtestArchivEintragChanged(FeldtestArchivZeile? value)
    {
        // A null selection keeps the previous archive status text.
        if (value is null)
        {
            return;
        }

        FeldtestArchivStatus = "Archivereignis ausgewählt: " + value.Anzeige;
    }

    partial void OnFeldtestBerichtBeobachtungChanged(string value)
    {
        // Report text fields only update the draft change status, without the throttled export
        // overview refresh the team fields request.
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
    }

    partial void OnFeldtestBerichtUrsacheChanged(string value)
    {
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
    }

    partial void OnFeldtestBerichtMassnahmeChanged(string value)
    {
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
    }

    partial void OnFeldtestBerichtErgebnisChanged(string value)
    {
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
    }

    partial void OnFeldtestBerichtBeteiligteStationenChanged(string value)
    {
        AktualisiereFeldtestBerichtEntwurfAenderungsstatus();
    }

    partial void OnStationsRufzeichenChanged(string? oldValue, string newValue)
    {
        // Passes the previous callsign so the station identity update can work with the old value;
        // the locator and QTH hooks below pass null.
        AktualisiereStationskennungAusProfil(oldValue);
    }

    partial void OnOperatorNameChanged(string value)
    {
        // Operator name, TRX and antenna descriptions only refresh the profile status and leave
        // the station identity alone.
        AktualisiereStationsprofilStatus();
    }

    partial void OnStationsLocatorChanged(string value)
    {
        AktualisiereStationskennungAusProfil(null);
    }

    partial void OnStationsQthChanged(string value)
    {
        AktualisiereStationskennungAusProfil(null);
    }

    partial void OnStationsTrxBeschreibungChanged(string value)
    {
        AktualisiereStationsprofilStatus();
    }

    partial void OnStationsAntenneBeschreibungChanged(string value)
    {
        AktualisiereStationsprofilStatus();
    }
}
