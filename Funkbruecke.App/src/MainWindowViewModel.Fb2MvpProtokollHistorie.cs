/*
 * Builds status records for the field-test report and export, and a chain of follow-up evidence
 * records for the FB2-MVP test sequence. The chain runs from capture run, WAV save, RX evaluation
 * and target/actual comparison, through device check, dry run and proximity decision, to
 * two-station preparation, single-step test order, hard test-TX release, role check, passive
 * observation and ACK/NACK binding. Each builder takes the previous stage as an optional argument
 * and, when it is null, builds that stage from the current view-model fields, so calling a late
 * stage with no arguments rebuilds the earlier stages too. Callers that already hold an earlier
 * stage should pass it in, because the defaults call SpeichereFb2MvpCaptureWavWennMoeglich and
 * AktualisiereFb2MvpCaptureWavRxAuswertungWennMoeglich again. The decisions themselves are made by
 * the static FunkbrueckeFeldtestBeta methods; this code only gathers flags, fields and texts for
 * them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Speicher;
using Funkbruecke.Core.Kern;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Linq;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Builds the export entry for dry-run protocols. A count of zero gives status "Warnung" and a
    /// hint to save a protocol; any other count gives "OK", the count formatted with N0, and the
    /// first entry of the history reported as the newest proof with its file name, time and folder.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeFb2MvpTrockenlaufProtokollHistorieExportQuelle()
    {
        // The history collection is refreshed before Count and FirstOrDefault are read, so the
        // entry reflects the current folder contents rather than the last refresh.
        AktualisiereFb2MvpTrockenlaufProtokollHistorie();
        var anzahl = Fb2MvpTrockenlaufProtokollHistorie.Count;
        var erster = Fb2MvpTrockenlaufProtokollHistorie.FirstOrDefault();
        var nachweis = "v0.9.122-FB2-MVP-Geräte-Trockenlauf-Protokolle";
        var status = anzahl > 0 ? "OK" : "Warnung";
        var zustand = anzahl > 0 ? $"{anzahl:N0} Protokoll(e) vorhanden" : "noch kein Trockenlauf-Protokoll";
        // The folder path is recomputed from ErmittleDatenOrdner in both branches, so the
        // no-protocol case still tells the user where files are expected.
        var details = anzahl > 0 ? $"Neuester Nachweis {erster?.Dateiname} · {erster?.Zeitpunkt} · Ordner {ErmittleFb2MvpTrockenlaufProtokollOrdner()}" : $"Ordner {ErmittleFb2MvpTrockenlaufProtokollOrdner()}";
        var hinweis = anzahl > 0 ? "Protokoll als Berichtanlage prüfen." : "Trockenlauf-Protokoll speichern.";
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle(nachweis, status, zustand, details, hinweis);
    }

    /// <summary>
    /// Builds the report section for QSO protocols from the overview the store returns for
    /// LadeUebersicht(12). An empty result gives a "Warnung" section that names the store folder
    /// and asks for a first complete QSO. Otherwise the section is "OK" and describes the first
    /// returned entry as the newest.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFb2MvpQsoProtokollHistorieBerichtAbschnitt()
    {
        // The count shown later is the number of entries this call returns, not a separate
        // directory scan.
        var eintraege = _fb2MvpQsoProtokollSpeicher.LadeUebersicht(12);
        if (eintraege.Count == 0)
        {
            return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestBerichtAbschnitt(
                "FB2-MVP-QSO-Protokoll-Historie",
                "Warnung",
                "FB2-MVP-QSO-Protokolle: noch kein lokaler QSO-Nachweis gespeichert.",
                "Ordner " + _fb2MvpQsoProtokollSpeicher.Ordner + " ist noch ohne QSO-Protokolldatei.",
                "Erstes vollständiges FB2-MVP-QSO im Assistenten durchführen und QSO-Protokoll speichern.");
        }

        // The first entry is treated as the newest. Its timestamp is converted to local time, and
        // its checksum is printed as four uppercase hex digits, so 0x1a2b appears as "1A2B".
        var neuester = eintraege.First();
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestBerichtAbschnitt(
            "FB2-MVP-QSO-Protokoll-Historie",
            "OK",
            $"FB2-MVP-QSO-Protokolle: {eintraege.Count:N0} lokale Nachweisdatei(en) gefunden.",
            $"Neuester Nachweis {neuester.ProtokollId} vom {neuester.ErstelltAm.ToLocalTime():yyyy-MM-dd HH:mm:ss}; Stationen {neuester.Stationspaar}; Auftrag {neuester.Auftragskennung}; Sequenz {neuester.Sequenznummer}; CRC {neuester.ProtokollPruefsumme:X4}; Ordner {_fb2MvpQsoProtokollSpeicher.Ordner}.",
            "QSO-Protokoll als Berichtanlage prüfen und mit Feldtest-Export archivieren.");
    }

    /// <summary>
    /// Produces the same QSO-protocol facts as the report section, shaped as an export source with
    /// a shorter dot-separated detail line that also carries ModusName. It queries the store on its
    /// own, so producing both the section and the export reads the store twice.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle ErzeugeFb2MvpQsoProtokollHistorieExportQuelle()
    {
        var eintraege = _fb2MvpQsoProtokollSpeicher.LadeUebersicht(12);
        if (eintraege.Count == 0)
        {
            return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle(
                "v0.9.172-FB2-MVP-QSO-Protokolle",
                "Warnung",
                "noch kein FB2-MVP-QSO-Protokoll",
                "Ordner " + _fb2MvpQsoProtokollSpeicher.Ordner,
                "Vollständiges FB2-MVP-QSO durchführen und QSO-Protokoll speichern.");
        }

        // As in the report section, the first entry is the one described as the newest proof.
        var neuester = eintraege.First();
        return new Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle(
            "v0.9.172-FB2-MVP-QSO-Protokolle",
            "OK",
            $"{eintraege.Count:N0} QSO-Protokoll(e) vorhanden",
            $"Neuester Nachweis {neuester.ProtokollId} · {neuester.ErstelltAm.ToLocalTime():yyyy-MM-dd HH:mm:ss} · {neuester.Stationspaar} · {neuester.ModusName} · Auftrag {neuester.Auftragskennung} · CRC {neuester.ProtokollPruefsumme:X4} · Ordner {_fb2MvpQsoProtokollSpeicher.Ordner}",
            "QSO-Protokoll als Feldtestanlage prüfen.");
    }
    /// <summary>
    /// Each protocol or proof type gets its own fixed subfolder below the common data folder.
    /// </summary>
    private static string ErmittleFb2MvpTrockenlaufProtokollOrdner() => Path.Combine(ErmittleDatenOrdner(), "fb2-mvp-trockenlauf-protokolle");
    private static string ErmittleHardwareTestProtokollOrdner() => Path.Combine(ErmittleDatenOrdner(), "ft-991a-praxistest-protokolle");
    private static string ErmittleFb2MvpFunknaeheBelegOrdner() => Path.Combine(ErmittleDatenOrdner(), "fb2-mvp-funknaehe-belege");
    /// <summary>
    /// The channel counts as free only while PTT is off, and then either the free-channel check is
    /// switched off or the FB1 lock time has passed. For example, with the check active, a lock
    /// until 12:00:10 UTC and a current time of 12:00:05 UTC, the result is false.
    /// </summary>
    private bool IstFb2MvpKanalFrei() => !PttAktiv && (!KanalFreiPruefungAktiv || _fb1KanalGesperrtBis <= DateTimeOffset.UtcNow);

    /// <summary>
    /// A valid FB1 frame counts as current only when the last listening-window frame text is
    /// non-blank, a receive time was recorded (not MinValue), and that time is at most 30 minutes
    /// old. For example, a frame heard at 10:00 still blocks at 10:29 but no longer at 10:31. The
    /// out text describes the outcome for reports.
    /// </summary>
    private bool IstFb2MvpGueltigerFb1RahmenAktuell(out string nachweis)
    {
        // DateTimeOffset subtraction compares instants regardless of offset, so a local Now
        // against the stored receive time gives the real elapsed time.
        var aktuell = !string.IsNullOrWhiteSpace(_letztesFb1HorchfensterRahmen)
            && _letztesFb1SignalGehoert != DateTimeOffset.MinValue
            && DateTimeOffset.Now - _letztesFb1SignalGehoert <= TimeSpan.FromMinutes(30);
        nachweis = aktuell ? "gültiger FB1-Rahmen von " + _letztesFb1SignalAbsender + "; Funknähe-Test blockiert" : "kein aktueller gültiger FB1-Rahmen; RX-Pegel bleibt unbeachtlich";
        return aktuell;
    }

    /// <summary>
    /// Describes the capture run from a snapshot of the FB2 RX audio. Duration is the sample count
    /// divided by 48000, so 96000 samples give 2.0 seconds and an empty buffer gives 0. The run
    /// counts as started if a start time is stored, input is active, or samples exist. It counts as
    /// stopped if a stop time is stored, or if samples exist while input is inactive.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureMesslauf(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung? funknaehe = null)
    {
        var rx = ErzeugeFb2AudioRxSnapshot();
        var dauer = rx.Length > 0 ? rx.Length / 48000d : 0d;
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureMesslauf(
            funknaehe ?? ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitung(),
            messlaufGestartet: _fb2MvpCaptureMesslaufGestartetAm.HasValue || AudioEingangAktiv || rx.Length > 0,
            messlaufGestoppt: _fb2MvpCaptureMesslaufGestopptAm.HasValue || (rx.Length > 0 && !AudioEingangAktiv),
            audioEingangAktiv: AudioEingangAktiv,
            audioEingang: AusgewaehlterAudioEingang?.Name ?? "kein Audioeingang gewählt",
            sampleAnzahl: rx.Length,
            dauerSekunden: dauer);
    }

    /// <summary>
    /// Each call attempts a WAV save through SpeichereFb2MvpCaptureWavWennMoeglich, so repeated
    /// default calls can write repeatedly. When no file was written, the fields fall back to
    /// placeholder texts, 0 samples, 48000 Hz, 0 seconds and checksum 0.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf? messlauf = null)
    {
        var mess = messlauf ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureMesslauf();
        var gespeichert = SpeichereFb2MvpCaptureWavWennMoeglich(mess);
        var datei = gespeichert.Dateien;
        var pruefung = gespeichert.Pruefung;
        // The comparisons with true turn a missing check result into false rather than null.
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureWavSpeicherung(
            mess,
            wavGeschrieben: datei is not null,
            wavPruefungGueltig: pruefung?.IstGueltig == true,
            wavWiederanalyseMoeglich: pruefung?.KannErneutAusgewertetWerden == true,
            audioAufnahmeId: datei?.AudioAufnahmeId ?? "keine Aufnahme-ID",
            wavPfad: datei?.WavPfad ?? "keine WAV-Datei",
            sampleAnzahl: datei?.SampleAnzahl ?? 0,
            abtastrateHz: datei?.AbtastrateHz ?? 48000,
            dauerSekunden: datei?.DauerSekunden ?? 0,
            wavPruefsumme: datei?.AufzeichnungPruefsumme ?? 0);
    }

    /// <summary>
    /// The stored RX analysis results are refreshed before they are read. Without the refresh, the
    /// fields passed below would still describe an earlier capture. The speicherung argument is
    /// only forwarded to the evidence record; the refresh works from the view-model's own fields.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertung(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung? speicherung = null)
    {
        var wav = speicherung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung();
        AktualisiereFb2MvpCaptureWavRxAuswertungWennMoeglich();
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureWavRxAuswertung(
            wav,
            wavGeladen: _fb2MvpLetzteCaptureWavGeladen,
            fb2RahmenErkannt: _fb2MvpLetzteCaptureRxRahmenErkannt,
            modus: _fb2MvpLetzteCaptureRxModus,
            symboltreffer: _fb2MvpLetzteCaptureRxSymboltreffer,
            symbolabweichungen: _fb2MvpLetzteCaptureRxSymbolabweichungen);
    }

    /// <summary>
    /// The comparison uses one WAV save and an RX evaluation built from that same save, so both
    /// sides describe the same capture.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleich(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung? speicherung = null, Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung? auswertung = null)
    {
        var wav = speicherung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung();
        var rx = auswertung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertung(wav);
        // Repetition samples and duration count only if the local audio output actually ran;
        // otherwise both are zero.
        var wiederholungSamples = _fb2MvpLokaleAudioausgabeAusgefuehrt ? _fb2MvpLokaleAudioausgabeSamples : 0;
        var wiederholungDauer = _fb2MvpLokaleAudioausgabeAusgefuehrt ? _fb2MvpLokaleAudioausgabeDauerSekunden : 0d;
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureSollIstVergleich(
            wav,
            rx,
            wiederholungSamples,
            wiederholungDauer);
    }

    /// <summary>
    /// Device check for the transceiver. Readiness of audio output and input means only that a
    /// device is selected, and CAT readability is the CatVerbunden flag. The HF lock is always
    /// passed as true, and the CAT text says PTT stays off.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck ErzeugeFeldtestBetaFolgebelegFb2MvpFt991aGeraetecheck(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich? vergleich = null)
    {
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpFt991aGeraetecheck(
            vergleich ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleich(),
            audioAusgangBereit: AusgewaehlterAudioAusgang is not null,
            audioEingangBereit: AusgewaehlterAudioEingang is not null,
            catLesbar: CatVerbunden,
            pttAus: !PttAktiv,
            hfGesperrt: true,
            audioAusgang: AusgewaehlterAudioAusgang?.Name ?? "kein Audioausgang gewählt",
            audioEingang: AusgewaehlterAudioEingang?.Name ?? "kein Audioeingang gewählt",
            catStatus: CatVerbunden ? "CAT lesbar; PTT bleibt aus" : "CAT noch nicht lesbar");
    }

    /// <summary>
    /// The dry run builds the WAV save once and threads it into the RX evaluation and the
    /// comparison, so all three describe one capture and the save is not repeated for each stage.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteTrockenlauf(
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck? check = null,
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung? speicherung = null,
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung? auswertung = null,
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich? vergleich = null)
    {
        var wav = speicherung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung();
        var rx = auswertung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertung(wav);
        var vgl = vergleich ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleich(wav, rx);
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpGeraeteTrockenlauf(
            check ?? ErzeugeFeldtestBetaFolgebelegFb2MvpFt991aGeraetecheck(vgl),
            lokaleAudioausgabeErledigt: _fb2MvpLokaleAudioausgabeAusgefuehrt && _fb2MvpLokaleAudioausgabeFehlerfrei,
            captureWavErledigt: wav.WavSpeicherungBereit,
            rxAuswertungErledigt: rx.WavRxAuswertungBereit,
            sollIstErledigt: vgl.VergleichBereit);
    }

    /// <summary>
    /// The FB1 freshness test repeats the 30-minute rule of IstFb2MvpGueltigerFb1RahmenAktuell
    /// inline. The free-frequency, listening-window and test-lead confirmations are passed as
    /// constant true, so only the FB1 frame state depends on live data here.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidung(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf? trockenlauf = null)
    {
        var jetzt = DateTimeOffset.Now;
        var fb1Aktuell = !string.IsNullOrWhiteSpace(_letztesFb1HorchfensterRahmen)
            && _letztesFb1SignalGehoert != DateTimeOffset.MinValue
            && jetzt - _letztesFb1SignalGehoert <= TimeSpan.FromMinutes(30);
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpFunknaeheEntscheidung(
            trockenlauf ?? ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteTrockenlauf(),
            frequenzFreiGeprueft: true,
            fb1HorchfensterBestaetigt: true,
            keinGueltigerFb1Rahmen: !fb1Aktuell,
            testleitungBestaetigt: true);
    }

    /// <summary>
    /// The two-station preparation uses live readiness values. The counterpart callsign is the
    /// trimmed typed value if present, otherwise the sender of the last received counterpart RX
    /// frame, otherwise the lead-station callsign.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestvorbereitung ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenTestvorbereitung(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung? entscheidung = null)
    {
        var kanalFrei = IstFb2MvpKanalFrei();
        var fb1Frei = !IstFb2MvpGueltigerFb1RahmenAktuell(out var fb1Token);
        var rx = ErzeugeFb2MvpGegenstationsRxErgebnis();
        // The own RX side counts as ready if any of these holds: audio input running, a capture
        // run started, a WAV loaded, or an FB2 frame detected.
        var rxFenster = AudioEingangAktiv || _fb2MvpCaptureMesslaufGestartetAm.HasValue || _fb2MvpLetzteCaptureWavGeladen || _fb2MvpLetzteCaptureRxRahmenErkannt;
        var gegenstation = !string.IsNullOrWhiteSpace(Fb2MvpZweiStationenGegenstation) ? Fb2MvpZweiStationenGegenstation.Trim() : _fb2MvpLetzterGegenstationsRxRahmen?.Kopf.Absender ?? LeitstationRufzeichen;
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenTestvorbereitung(
            entscheidung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidung(),
            eigeneStation: EigenesRufzeichen,
            gegenstation: gegenstation,
            frequenzHz: ErmittleAktuelleFrequenzHzFuerNachweis(),
            betriebsprofil: ErmittleFb2Betriebsprofil(),
            modus: ErmittleAusgewaehltenFb2LaborModus(),
            frequenzFreiGeprueft: kanalFrei,
            fb1HorchfensterAktiv: Fb1HorchfensterAktiv,
            keinGueltigerFb1Rahmen: fb1Frei,
            eigeneStationRxBereit: rxFenster,
            gegenstationRxBestaetigt: Fb2MvpZweiStationenGegenstationBestaetigt || rx.NachweisBestaetigt,
            gegenstationBestaetigt: Fb2MvpZweiStationenGegenstationBestaetigt,
            testleitungBestaetigt: Fb2MvpZweiStationenTestleitungBestaetigt,
            abbruchregelBestaetigt: Fb2MvpZweiStationenAbbruchregelBestaetigt);
    }

    /// <summary>
    /// The sequence number is clamped to 1..65535 before the cast to ushort, so out-of-range input
    /// saturates instead of wrapping: 0 becomes 1 and 70000 becomes 65535 rather than 4464. The
    /// observation window is clamped to 5..300 seconds, so 2 becomes 5.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestvorbereitung? vorbereitung = null)
    {
        var sequenz = (ushort)Math.Clamp(Fb2MvpZweiStationenEinzelschrittSequenznummer, 1, 65535);
        var fenster = Math.Clamp(Fb2MvpZweiStationenEinzelschrittBeobachtungsfensterSekunden, 5, 300);
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(
            vorbereitung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenTestvorbereitung(),
            sequenznummer: sequenz,
            beobachtungsfensterSekunden: fenster,
            abbruchregel: Fb2MvpZweiStationenEinzelschrittAbbruchregel);
    }

    /// <summary>
    /// Gathers every gate input for the hard test-TX release. The order is built first when absent,
    /// and the remaining values are read fresh from the current state.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag? auftrag = null)
    {
        auftrag ??= ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
        var kanalFrei = IstFb2MvpKanalFrei();
        var fb1Frei = !IstFb2MvpGueltigerFb1RahmenAktuell(out var fb1Token);
        var rxFenster = AudioEingangAktiv || _fb2MvpCaptureMesslaufGestartetAm.HasValue || _fb2MvpLetzteCaptureWavGeladen || _fb2MvpLetzteCaptureRxRahmenErkannt;
        var rx = ErzeugeFb2MvpGegenstationsRxErgebnis();
        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(
            auftrag: auftrag,
            gegenstationBestaetigt: Fb2MvpZweiStationenGegenstationBestaetigt,
            testleitungBestaetigt: Fb2MvpZweiStationenTestleitungBestaetigt,
            abbruchregelBestaetigt: Fb2MvpZweiStationenAbbruchregelBestaetigt,
            eigeneStationRxBereit: rxFenster,
            gegenstationRxBestaetigt: Fb2MvpZweiStationenGegenstationBestaetigt || rx.NachweisBestaetigt,
            audioAusgangGewaehlt: AusgewaehlterAudioAusgang is not null,
            audioEingangAktiv: AudioEingangAktiv,
            kanalpruefungAktiv: KanalFreiPruefungAktiv,
            frequenzFreiGeprueft: kanalFrei,
            fb1HorchfensterAktiv: Fb1HorchfensterAktiv,
            keinGueltigerFb1Rahmen: fb1Frei,
            lokaleKetteBereit: IstFb2MvpLokaleKetteBereit(),
            bedienfreigabeAktiv: Fb2MvpTestTxFreigegeben,
            catVerbunden: CatVerbunden,
            echteCatPttFreigegeben: SendemotorEchtePttFreigegeben,
            pttAktiv: PttAktiv,
            sendepfadLaeuft: _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
            testaudioFreigegeben: Fb2TestaudioFreigegeben,
            produktiverFb2TxWeiterGesperrt: _fb2MvpProduktiverTxBleibtGesperrt);
    }


    /// <summary>
    /// The release is built from the same order that is passed in, so the role check and the
    /// release refer to one order. Roles are taken from that order: test lead is the own callsign,
    /// sender is the order's own station and observer is its counterpart. The roles count as read
    /// out before the start only when all three confirmations are set.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpFeldtestStartRollencheck ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag? auftrag = null,
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe? freigabe = null)
    {
        auftrag ??= ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
        freigabe ??= ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(auftrag);
        var realteilnahme = Fb2MvpZweiStationenGegenstationBestaetigt
            && Fb2MvpZweiStationenTestleitungBestaetigt
            && Fb2MvpZweiStationenAbbruchregelBestaetigt;

        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpFeldtestStartRollencheck(
            auftrag: auftrag,
            freigabe: freigabe,
            testleitung: EigenesRufzeichen,
            bedienerSendestation: auftrag.EigeneStation,
            beobachterEmpfangsstation: auftrag.Gegenstation,
            testleitungBestaetigt: Fb2MvpZweiStationenTestleitungBestaetigt,
            gegenstationBestaetigt: Fb2MvpZweiStationenGegenstationBestaetigt,
            rollenVorStartVorgelesen: realteilnahme,
            qsoProtokollPflichtanlageBekannt: true);
    }

    /// <summary>
    /// Resolves the order in this sequence: the argument, then the last sent test-TX order, then a
    /// newly built one. A release is kept only if its order ID matches case-insensitively.
    /// Otherwise the stored last release is used if its ID matches, and if not, a new release is
    /// built for this order.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag? auftrag = null,
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe? freigabe = null)
    {
        auftrag ??= _fb2MvpLetzterTestTxAuftrag ?? ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
        if (freigabe is null || !string.Equals(freigabe.Auftragskennung, auftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase))
            freigabe = _fb2MvpLetzteHarteTestTxFreigabe is not null && string.Equals(_fb2MvpLetzteHarteTestTxFreigabe.Auftragskennung, auftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
                ? _fb2MvpLetzteHarteTestTxFreigabe
                : ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(auftrag);
        var rueckmeldungRx = ErzeugeFb2MvpRueckmeldungRxErgebnis();
        // The stored send time is used only if the last sent frame matches the order in sequence
        // number, mode, sender and recipient (callsigns case-insensitive). For example, with order
        // sequence 7 and last frame sequence 6, the time becomes null and testTxGesendet is false.
        var zeitpunkt = _fb2MvpLetzterTestTxGesendetZeitpunkt.HasValue
            && _fb2MvpLetzterTestTxRahmen is not null
            && _fb2MvpLetzterTestTxRahmen.Kopf.Sequenznummer == auftrag.Sequenznummer
            && _fb2MvpLetzterTestTxRahmen.Kopf.Modus == auftrag.MvpModus
            && string.Equals(_fb2MvpLetzterTestTxRahmen.Kopf.Absender, auftrag.EigeneStation, StringComparison.OrdinalIgnoreCase)
            && string.Equals(_fb2MvpLetzterTestTxRahmen.Kopf.Empfaenger, auftrag.Gegenstation, StringComparison.OrdinalIgnoreCase)
                ? _fb2MvpLetzterTestTxGesendetZeitpunkt
                : null;

        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(
            auftrag: auftrag,
            freigabe: freigabe,
            testTxGesendet: zeitpunkt.HasValue,
            testTxGesendetAm: zeitpunkt,
            jetzt: DateTimeOffset.UtcNow,
            AudioEingangAktiv,
            Fb2DauerRxAktiv,
            ackNackEmpfangen: rueckmeldungRx.RueckmeldungZugeordnet,
            pttAktiv: PttAktiv,
            sendepfadLaeuft: _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
            produktiverFb2TxWeiterGesperrt: _fb2MvpProduktiverTxBleibtGesperrt);
    }

    /// <summary>
    /// Binds a received ACK/NACK to the test order. The order and release are resolved in the same
    /// way as for the passive observation, and then the observation is built from that resolved
    /// pair, so all three share one order ID. A passed-in observation or RX result is used as
    /// given.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag? auftrag = null,
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe? freigabe = null,
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung? beobachtung = null,
        Funkbruecke.Core.Kern.Fb2MvpRueckmeldungRxErgebnis? rueckmeldungRx = null)
    {
        auftrag ??= _fb2MvpLetzterTestTxAuftrag ?? ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
        if (freigabe is null || !string.Equals(freigabe.Auftragskennung, auftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase))
            freigabe = _fb2MvpLetzteHarteTestTxFreigabe is not null && string.Equals(_fb2MvpLetzteHarteTestTxFreigabe.Auftragskennung, auftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
                ? _fb2MvpLetzteHarteTestTxFreigabe
                : ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(auftrag);
        beobachtung ??= ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(auftrag, freigabe);
        rueckmeldungRx ??= ErzeugeFb2MvpRueckmeldungRxErgebnis();

        return Funkbruecke.Core.Kern.FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(
            auftrag,
            freigabe,
            beobachtung,
            rueckmeldungRx,
            empfangenerRueckmeldungsRahmen: _fb2MvpLetzterRueckmeldungRxRahmen,
            rueckmeldungEmpfangenAm: _fb2MvpLetzterRueckmeldungRxZeitpunkt,
            jetzt: DateTimeOffset.UtcNow,
            pttAktiv: PttAktiv,
            irgendeinSenderLaeuft: _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
            produktiverTxBleibtGesperrt: _fb2MvpProduktiverTxBleibtGesperrt);
    }

    /// <summary>
    /// Returns the frequency in Hz for evidence records, parsed from the frequency input text. If
    /// parsing throws FormatException or OverflowException, it uses the selected frequency
    /// template, or 0 if none is selected; any other exception propagates to the caller.
    /// </summary>
    private long ErmittleAktuelleFrequenzHzFuerNachweis()
    {
        try
        {
            return Funkbruecke.Infrastructure.Cat.CatFrequenzFormatierer.ParseFrequenzHz(FrequenzEingabe);
        }
        catch (Exception exception) when (exception is FormatException or OverflowException)
        {
            return AusgewaehlteFrequenzVorlage?.FrequenzHz ?? 0;
        }
    }
}
