/*
 * Handles received frame text, loopback demodulation, NACK preparation, a stepwise hardware test
 * with saved protocols, and FB2-MVP capture runs on the audio input. Received text is tried as an
 * FB2 link beacon, then as an FB2 frame, then as an FB1 packet, and the first codec that succeeds
 * gets the text. The loopback commands turn an FB1 frame into audio samples with the modem and
 * demodulate them again with the same settings. The capture commands share _liveRxSamples and the
 * _fb2MvpCapture... fields with StarteStoppeAudioEingang, which keeps the sample buffer on stop
 * only while a capture run is flagged as running.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Tries the decoders in a fixed order and returns after the first match, so the order sets
    /// precedence: link beacon, then FB2 frame, then FB1 packet.
    /// </summary>
    [RelayCommand]
    private void DekodiereEmpfangsRahmen()
    {
        if (string.IsNullOrWhiteSpace(EmpfangsRahmenEingabe))
        {
            EmpfangsStatus = "Kein Empfangsrahmen eingetragen.";
            return;
        }

        // The beacon search runs on the whole input and also returns the text before the beacon,
        // which is handed on with the source label "RX-Feld".
        if (Fb2LinkBakeCodec.VersucheFindenUndDekodieren(EmpfangsRahmenEingabe, out var vorFb2LinkBakeText, out var fb2LinkBake, out var fb2LinkBakeFehler)
            && fb2LinkBake is not null)
        {
            VerarbeiteFb2LinkBake(fb2LinkBake, vorFb2LinkBakeText, "RX-Feld");
            return;
        }

        if (Fb2RahmenCodec.VersucheFindenRahmen(EmpfangsRahmenEingabe, out var vorFb2Text, out var fb2Rahmen, out var fb2Fehler)
            && fb2Rahmen is not null)
        {
            VerarbeiteFb2Rahmen(fb2Rahmen, vorFb2Text, "RX-Feld");
            return;
        }

        // Reached only when neither FB2 search matched. Any input that still contains the ordinal
        // marker "FB2|" is reported as a damaged FB2 frame and never reaches the FB1 parser. The
        // message used is fb2Fehler from the frame search, not the beacon error.
        if (EmpfangsRahmenEingabe.Contains("FB2|", StringComparison.Ordinal))
        {
            EmpfangsStatus = $"FB2-Rahmen verworfen: {fb2Fehler}";
            PaketStatus = "FB2-Rahmen nicht übernommen: CRC oder Format ungültig.";
            EinfachFb2RxZuordnungStatus = "FB2-Zuordnung: defekter FB2-Rahmen.";
            EinfachFb2RxZuordnungDetail = fb2Fehler;
            // A damaged frame is also passed to the direct-QSO check as an error against the
            // current QSO state and own call sign.
            UebernehmeFb2DirektRxBewertung(
                Fb2DirektQsoPruefung.BewerteFehler(_fb2DirektQsoZustand, EigenesRufzeichen, fb2Fehler),
                "RX-Feld");
            AktualisiereEinfachFb2RxHaertung(null, fb2Fehler);
            SetzeEinfachRxLage("RX: FB2-Rahmen verworfen.", $"Kein gültiger FB2-Rahmen: {fb2Fehler}", "Weiter hören oder Gegenstation um Wiederholung bitten.");
            FuegeDiagnoseHinzu("FB2-RX", "Fehler", fb2Fehler);
            FuegePaketMonitorHinzu("RX", "-", "FB2 defekt", fb2Fehler);
            FuegeFb2DirektFeldtestEintrag("RX", "FB2 defekt", fb2Fehler);
            return;
        }

        // FB1 is the last fallback. A false return and a true return with a null result are both
        // treated as a rejected frame.
        if (!FunkbrueckePaketCodec.VersucheDekodierenMitMetadaten(EmpfangsRahmenEingabe, out var dekodiert, out var fehlergrund) || dekodiert is null)
        {
            EmpfangsStatus = $"Rahmen verworfen: {fehlergrund}";
            FuegeDiagnoseHinzu("FB1-RX", "Fehler", fehlergrund);
            FuegePaketMonitorHinzu("RX", "-", "Fehler", fehlergrund);
            PaketStatus = "FB1-Rahmen nicht übernommen: CRC oder Format ungültig.";
            SetzeEinfachRxLage(
                "RX: Rahmen verworfen.",
                $"Kein gültiger FB1-/FB2-Rahmen: {fehlergrund}",
                "Weiter hören oder Gegenstation um Wiederholung bitten.");
            return;
        }

        // Passes the trimmed input as the raw frame text, so surrounding whitespace or line breaks
        // do not end up in the stored frame.
        VerarbeiteEmpfangenesPaket(
            dekodiert.Paket,
            EmpfangsRahmenEingabe.Trim(),
            FormatiereKompressionsHinweis(dekodiert));
    }

    [RelayCommand]
    private void SimuliereZweiFskEmpfang()
    {
        _rxSequenz++;
        // Builds a fixed routine chat packet, encodes it as FB1, modulates it, and demodulates it
        // again without any audio hardware.
        var testPaket = ErzeugeEmpfangsTestPaket(
            PaketTyp.Chat,
            PaketPrioritaet.Routine,
            "2-FSK-Empfangstest: Audio wurde demoduliert und als FB1 übernommen.");
        var rahmen = FunkbrueckePaketCodec.Kodiere(testPaket);
        var audioSamples = _modem.ErzeugeGerahmteAudioSamples(
            rahmen.RahmenText,
            ModemBaudrate,
            MarkFrequenzHz,
            SpaceFrequenzHz,
            48000);
        // Demodulates with the same baud rate, mark and space frequencies and the value 48000 used
        // for modulation, plus the configured RX frequency search range and step.
        var ergebnis = _modem.DemoduliereFb1RahmenMitTaktsuche(
            audioSamples,
            ModemBaudrate,
            MarkFrequenzHz,
            SpaceFrequenzHz,
            48000,
            null,
            RxFrequenzSuchbereichHz,
            RxFrequenzSuchschrittHz);
        UebernehmeDemodulationsErgebnis(ergebnis);
    }

    [RelayCommand]
    private void DemoduliereLetztenTxRahmen()
    {
        // Only frames that start with "FB1|" (ordinal, case-sensitive) can be looped back. An
        // empty last frame and FB2 frames stop here with a status message.
        if (!LetzterPaketRahmen.StartsWith("FB1|", StringComparison.Ordinal))
        {
            DemodulatorStatus = "Es liegt noch kein TX-Rahmen für den Loopback-Demodulator vor.";
            return;
        }

        var audioSamples = _modem.ErzeugeGerahmteAudioSamples(
            LetzterPaketRahmen,
            ModemBaudrate,
            MarkFrequenzHz,
            SpaceFrequenzHz,
            48000);
        var ergebnis = _modem.DemoduliereFb1RahmenMitTaktsuche(
            audioSamples,
            ModemBaudrate,
            MarkFrequenzHz,
            SpaceFrequenzHz,
            48000,
            null,
            RxFrequenzSuchbereichHz,
            RxFrequenzSuchschrittHz);
        UebernehmeDemodulationsErgebnis(ergebnis);
    }

    [RelayCommand]
    private void ErzeugeNackFuerLetztenEmpfang()
    {
        // Needs a packet kept from an earlier valid reception. Without one, nothing is queued.
        if (_letztesEmpfangenesPaket is null)
        {
            EmpfangsStatus = "Für ein NACK liegt noch kein gültiges Empfangspaket vor.";
            return;
        }

        BereiteNackFuerPaketVor(_letztesEmpfangenesPaket, "manuell abgelehnt");
        AktualisiereEinfachQsoLage();
    }

    /// <summary>
    /// Returns true only when a new NACK was queued. If an ACK for the packet is already waiting,
    /// nothing is queued. If a NACK already exists, its frame is shown again and no duplicate is
    /// added.
    /// </summary>
    private bool BereiteNackFuerPaketVor(FunkbrueckePaket paket, string grund)
    {
        if (FindeAntwortAuftrag(paket, "ACK") is not null)
        {
            EmpfangsStatus = $"NACK für Sequenz {paket.Sequenznummer} nicht vorbereitet: ACK liegt bereits bereit.";
            PaketStatus = EmpfangsStatus;
            return false;
        }

        if (FindeAntwortAuftrag(paket, "NACK") is { } bestehendesNack)
        {
            // Reuses the queued NACK's frame text, so the displayed frame matches the job already
            // in the queue.
            LetztesAckRahmen = bestehendesNack.RahmenText;
            EmpfangsStatus = $"NACK für Sequenz {paket.Sequenznummer} liegt bereits in der Warteschlange.";
            PaketStatus = EmpfangsStatus;
            return false;
        }

        var nack = FunkbrueckePaketCodec.ErzeugeNack(paket, EigenesRufzeichen, grund);
        var ergebnis = FunkbrueckePaketCodec.Kodiere(nack);
        LetztesAckRahmen = ergebnis.RahmenText;
        // Inserting at index 0 puts the NACK ahead of every job already waiting in the send queue.
        Sendewarteschlange.Insert(0, new SendeAuftrag(
            "NACK",
            paket.Absender,
            $"NACK Sequenz {paket.Sequenznummer}",
            "bereit",
            ergebnis.RahmenText,
            Sequenznummer: nack.Sequenznummer));
        PaketStatus = $"FB1 NACK für Sequenz {paket.Sequenznummer} vorbereitet.";
        EmpfangsStatus = $"NACK an {paket.Absender} vorbereitet.";
        // The checksum is shown as at least four uppercase hex digits, for example 255 becomes
        // "00FF".
        FuegePaketMonitorHinzu(
            "TX",
            paket.Sequenznummer.ToString(CultureInfo.InvariantCulture),
            "NACK",
            $"NACK an {paket.Absender}, CRC {ergebnis.Pruefsumme:X4}");
        return true;
    }

    [RelayCommand]
    private void StarteHardwareTest()
    {
        // Resets the run to the first step and withdraws the audio output release given during an
        // earlier run.
        _hardwareTestIndex = 0;
        HardwareTestAudioAusgabeFreigegeben = false;
        for (var i = 0; i < HardwareTestSchritte.Count; i++)
        {
            // The with expression copies each step with a new Status and Ergebnis and writes it
            // back at the same index. The first step becomes "bereit" and all others "offen".
            HardwareTestSchritte[i] = HardwareTestSchritte[i] with
            {
                Status = i == 0 ? "bereit" : "offen",
                Ergebnis = i == 0 ? "Nächster Schritt startet die Portsuche." : "Noch nicht ausgeführt"
            };
        }

        HardwareTestProtokollStatus = "Praxistest-Protokoll bereit: noch nicht gespeichert.";
        AktualisiereHardwareTestBewertung("Praxistest gestartet. Schritt 1 ist bereit.");
        FuegeDiagnoseHinzu("Praxistest", "Start", "Windows-/FT-991A-Praxistest zurückgesetzt.");
    }

    [RelayCommand]
    private void BewerteHardwareTestStand()
    {
        AktualisiereHardwareTestBewertung("Stand manuell bewertet.");
        FuegeDiagnoseHinzu("Praxistest", "Bewertung", HardwareTestStatus);
    }

    [RelayCommand]
    private void SpeichereHardwareTestProtokoll()
    {
        try
        {
            // The evaluation is refreshed before the protocol text is built.
            AktualisiereHardwareTestBewertung("Protokoll wird gespeichert.");
            var ordner = ErmittleHardwareTestProtokollOrdner();
            Directory.CreateDirectory(ordner);
            // The local time goes into the file name down to the second. A second save within the
            // same second targets the same name, and File.WriteAllText overwrites it.
            var zeitstempel = DateTimeOffset.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            var pfad = Path.Combine(ordner, $"ft-991a-praxistest-{zeitstempel}.txt");
            File.WriteAllText(pfad, ErzeugeHardwareTestProtokollText(), Encoding.UTF8);
            HardwareTestProtokollStatus = $"Praxistest-Protokoll gespeichert: {Path.GetFileName(pfad)}.";
            // Passes the new path to the history refresh, which also runs from the refresh command
            // with null.
            AktualisiereHardwareTestProtokollHistorieIntern(pfad);
            FuegeDiagnoseHinzu("Praxistest", "Protokoll", HardwareTestProtokollStatus);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or InvalidOperationException)
        {
            // Only the listed file and argument exception types are turned into a status here. Any
            // other exception leaves the command.
            HardwareTestProtokollStatus = $"Praxistest-Protokoll konnte nicht gespeichert werden: {ex.Message}";
            FuegeDiagnoseHinzu("Praxistest", "Fehler", HardwareTestProtokollStatus);
        }
    }

    [RelayCommand]
    private void OeffneHardwareTestProtokollOrdner()
    {
        try
        {
            var ordner = ErmittleHardwareTestProtokollOrdner();
            Directory.CreateDirectory(ordner);
            // UseShellExecute lets the operating system shell open the folder path. Win32Exception
            // is caught in case the shell cannot open it.
            Process.Start(new ProcessStartInfo
            {
                FileName = ordner,
                UseShellExecute = true
            });
            HardwareTestProtokollStatus = $"Praxistest-Protokollordner geöffnet: {ordner}.";
            FuegeDiagnoseHinzu("Praxistest", "Ordner", HardwareTestProtokollStatus);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or InvalidOperationException or Win32Exception)
        {
            HardwareTestProtokollStatus = $"Praxistest-Protokollordner konnte nicht geöffnet werden: {ex.Message}";
            FuegeDiagnoseHinzu("Praxistest", "Fehler", HardwareTestProtokollStatus);
        }
    }

    [RelayCommand]
    private void AktualisiereHardwareTestProtokollHistorie()
    {
        AktualisiereHardwareTestProtokollHistorieIntern(null);
    }

    [RelayCommand]
    private void OeffneAusgewaehltesHardwareTestProtokoll()
    {
        var auswahl = AusgewaehltesHardwareTestProtokoll;
        // Without a selected history entry there is no path to open, so only the history status
        // changes.
        if (auswahl is null)
        {
            HardwareTestProtokollHistorieStatus = "Praxistest-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        try
        {
            // Opens the protocol file through the shell with its associated application. This
            // filter does not include ArgumentException, unlike the folder command.
            Process.Start(new ProcessStartInfo
            {
                FileName = auswahl.Pfad,
                UseShellExecute = true
            });
            HardwareTestProtokollHistorieStatus = $"Praxistest-Protokoll geöffnet: {auswahl.Dateiname}.";
            FuegeDiagnoseHinzu("Praxistest", "Protokoll geöffnet", HardwareTestProtokollHistorieStatus);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or Win32Exception)
        {
            HardwareTestProtokollHistorieStatus = $"Praxistest-Protokoll kann nicht geöffnet werden: {ex.Message}";
            FuegeDiagnoseHinzu("Praxistest", "Fehler", HardwareTestProtokollHistorieStatus);
        }
    }

    [RelayCommand]
    private async Task NaechsterHardwareTestSchritt()
    {
        // Once the index is past the last step, the command only re-evaluates and runs nothing.
        if (_hardwareTestIndex >= HardwareTestSchritte.Count)
        {
            AktualisiereHardwareTestBewertung("Praxistest ist vollständig durchlaufen.");
            return;
        }

        // The index is copied before the await, so the result or exception is written to the step
        // that was started even if the field changes meanwhile.
        var index = _hardwareTestIndex;
        SetzeHardwareTestSchritt(index, "läuft", "Wird ausgeführt ...");
        HardwareTestNaechsteAktion = $"Schritt {HardwareTestSchritte[index].Nummer} läuft: {HardwareTestSchritte[index].Name}.";

        try
        {
            var ergebnis = await FuehreHardwareTestSchrittAus(index);
            SetzeHardwareTestSchritt(index, ergebnis.Status, ergebnis.Ergebnis);
            // A blocking status leaves the index unchanged, so the next call repeats the same
            // step. Otherwise the index advances and the following step is marked "bereit". With
            // five steps, finishing index 4 sets the index to 5, and the next call reports
            // completion.
            if (!IstBlockierenderHardwareStatus(ergebnis.Status))
            {
                _hardwareTestIndex++;
                if (_hardwareTestIndex < HardwareTestSchritte.Count)
                {
                    SetzeHardwareTestSchritt(_hardwareTestIndex, "bereit", "Bereit für den nächsten Schritt.");
                }
            }

            AktualisiereHardwareTestBewertung(ergebnis.Ergebnis);
            FuegeDiagnoseHinzu("Praxistest", ergebnis.Status, ergebnis.Ergebnis);
        }
        catch (Exception ex)
        {
            // Any exception marks the step "Fehler" without advancing, so the same step can be run
            // again.
            SetzeHardwareTestSchritt(index, "Fehler", ex.Message);
            AktualisiereHardwareTestBewertung($"Praxistestfehler: {ex.Message}");
            FuegeDiagnoseHinzu("Praxistest", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private void StarteStoppeAudioEingang()
    {
        // Works as a toggle: the stop branch runs when input is active, the start branch
        // otherwise.
        if (AudioEingangAktiv)
        {
            _audioDienst.StoppeEingang();
            // During a capture run the stop keeps the buffer for WAV saving and RX evaluation and
            // records the stop time. Outside a run, the live samples are discarded.
            if (_fb2MvpCaptureMesslaufLaeuft)
            {
                _fb2MvpCaptureMesslaufGestopptAm = DateTimeOffset.Now;
                _fb2MvpCaptureMesslaufLaeuft = false;
                _fb2MvpCaptureMesslaufLetzteAktion = "Messlauf gestoppt; Capture-Puffer bleibt für WAV und RX-Auswertung erhalten.";
                AktualisiereFb2MvpCaptureBedienungStatus();
            }
            else
            {
                _liveRxSamples.Clear();
            }

            AudioEingangAktiv = false;
            AudioEingangSchaltflaechenText = "Audio starten";
            AudioStatus = "Audioeingang gestoppt.";
            FuegeAudioMonitorHinzu("Eingang", "Stopp", AudioStatus);
            AktualisiereKanalFreiStatus();
            AktualisiereFb2MvpBetriebsfreigabe();
            return;
        }

        // Starting needs a selected device. Its Nummer is what the audio service receives.
        if (AusgewaehlterAudioEingang is null)
        {
            AudioStatus = "Kein Audioeingang ausgewählt.";
            FuegeDiagnoseHinzu("Audio", "Hinweis", AudioStatus);
            return;
        }

        try
        {
            _audioDienst.StarteEingang(AusgewaehlterAudioEingang.Nummer);
            AudioEingangAktiv = true;
            AudioEingangSchaltflaechenText = "Audio stoppen";
            AudioStatus = "Audioeingang aktiv: " + AusgewaehlterAudioEingang.Name;
            FuegeAudioMonitorHinzu("Eingang", "Start", AudioStatus);
            AktualisiereKanalFreiStatus();
            AktualisiereFb2MvpBetriebsfreigabe();
        }
        catch (Exception ex)
        {
            // When starting throws, AudioEingangAktiv stays false. The capture-run start checks
            // that flag afterwards to detect the failure.
            AudioStatus = "Audio-Fehler: " + ex.Message;
            FuegeDiagnoseHinzu("Audio", "Fehler", ex.Message);
            FuegeAudioMonitorHinzu("Eingang", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private void StarteFb2MvpCaptureMesslauf()
    {
        if (AusgewaehlterAudioEingang is null)
        {
            Fb2MvpCaptureBedienungStatus = "FB2-MVP-Capture-Messlauf nicht gestartet: kein Audioeingang ausgewählt.";
            FuegeDiagnoseHinzu("FB2-MVP", "Capture", Fb2MvpCaptureBedienungStatus);
            return;
        }

        // Refuses to take over an input that was started outside a run. If a run is already
        // running with the input on, the method restarts the run, clearing the buffer and start
        // time without toggling the input.
        if (AudioEingangAktiv && !_fb2MvpCaptureMesslaufLaeuft)
        {
            Fb2MvpCaptureBedienungStatus = "FB2-MVP-Capture-Messlauf nicht gestartet: Audioeingang läuft bereits außerhalb des Messlaufs.";
            FuegeDiagnoseHinzu("FB2-MVP", "Capture", Fb2MvpCaptureBedienungStatus);
            return;
        }

        // Clears the buffer and all per-capture results before input starts, so samples and
        // checksums from earlier captures cannot mix into this run.
        _liveRxSamples.Clear();
        // The running flag is set before the toggle is called.
        _fb2MvpCaptureMesslaufLaeuft = true;
        _fb2MvpCaptureMesslaufGestartetAm = DateTimeOffset.Now;
        _fb2MvpCaptureMesslaufGestopptAm = null;
        _fb2MvpCaptureMesslaufStartSamples = 0;
        _fb2MvpCaptureMesslaufLetzteAktion = "Messlauf gestartet; Audioeingang sammelt lokale Samples, PTT und HF bleiben gesperrt.";
        _fb2MvpLetzteCaptureAufzeichnungPruefsumme = null;
        _fb2MvpLetzteCaptureRxSamplePruefsumme = null;
        _fb2MvpLetzteCaptureWavGeladen = false;
        _fb2MvpLetzteCaptureRxRahmenErkannt = false;
        _fb2MvpLetzteCaptureRxSymboltreffer = 0;
        _fb2MvpLetzteCaptureRxSymbolabweichungen = 0;
        // Reuses the toggle to start input, which also refreshes the channel-free status and
        // operating release.
        if (!AudioEingangAktiv)
        {
            StarteStoppeAudioEingang();
        }

        // The toggle catches its own exceptions, so a start failure is detected only by input
        // still being off. The running flag is then rolled back.
        if (!AudioEingangAktiv)
        {
            _fb2MvpCaptureMesslaufLaeuft = false;
            _fb2MvpCaptureMesslaufLetzteAktion = "Messlauf konnte nicht starten; Audioeingang blieb aus.";
        }

        AktualisiereFb2MvpCaptureBedienungStatus();
        AktualisiereFeldtestKurzstart();
        FuegeDiagnoseHinzu("FB2-MVP", "Capture", Fb2MvpCaptureBedienungStatus);
    }

    [RelayCommand]
    private void StoppeFb2MvpCaptureMesslauf()
    {
        // With input and run both off there is nothing to stop, so only the stop time and message
        // are recorded.
        if (!AudioEingangAktiv && !_fb2MvpCaptureMesslaufLaeuft)
        {
            _fb2MvpCaptureMesslaufGestopptAm = DateTimeOffset.Now;
            _fb2MvpCaptureMesslaufLetzteAktion = "Stopp bestätigt; Audioeingang war bereits aus.";
            AktualisiereFb2MvpCaptureBedienungStatus();
            AktualisiereFeldtestKurzstart();
            return;
        }

        // Input started outside a run is adopted as a run here. That makes the toggle's stop
        // branch keep the buffer instead of clearing it. An existing start time is kept by ??=.
        if (!_fb2MvpCaptureMesslaufLaeuft)
        {
            _fb2MvpCaptureMesslaufLaeuft = true;
            _fb2MvpCaptureMesslaufGestartetAm ??= DateTimeOffset.Now;
            _fb2MvpCaptureMesslaufLetzteAktion = "Audioeingang wurde als FB2-Capture-Messlauf gestoppt.";
        }

        // With input active, the toggle takes its stop branch, which stamps the stop time and
        // clears the running flag.
        StarteStoppeAudioEingang();
        AktualisiereFb2MvpCaptureBedienungStatus();
        AktualisiereFeldtestKurzstart();
        FuegeDiagnoseHinzu("FB2-MVP", "Capture", Fb2MvpCaptureBedienungStatus);
    }

    [RelayCommand]
    private void LeereFb2MvpCapturePuffer()
    {
        // Clears samples and per-capture results but leaves the run flag, the audio input and the
        // chosen WAV untouched. The refreshes that follow redraw every view derived from the
        // buffer.
        _liveRxSamples.Clear();
        _fb2MvpCaptureLetzterPufferGeleertAm = DateTimeOffset.Now;
        _fb2MvpCaptureMesslaufLetzteAktion = "Capture-Puffer geleert; gespeicherte WAV-Auswahl bleibt unverändert.";
        _fb2MvpLetzteCaptureAufzeichnungPruefsumme = null;
        _fb2MvpLetzteCaptureRxSamplePruefsumme = null;
        _fb2MvpLetzteCaptureWavGeladen = false;
        _fb2MvpLetzteCaptureRxRahmenErkannt = false;
        _fb2MvpLetzteCaptureRxSymboltreffer = 0;
        _fb2MvpLetzteCaptureRxSymbolabweichungen = 0;
        AktualisiereFb2MvpCaptureBedienungStatus();
        AktualisiereFb2MvpCaptureWavRxDiagnose();
        AktualisiereFb2MvpLokalenAudiotest();
        AktualisiereFb2MvpAudioSollIst();
        AktualisiereFeldtestKurzstart();
        FuegeDiagnoseHinzu("FB2-MVP", "Capture", "FB2-MVP-Capture-Puffer geleert.");
    }

    [RelayCommand]
    private void SpeichereFb2MvpCaptureWavManuell()
    {
        // With a null argument, the run entry is built from the current capture state. It is ready
        // only after a start, a stop and collected samples.
        var startEintrag = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureMesslauf(null);
        if (!startEintrag.MesslaufBereit)
        {
            Fb2MvpCaptureBedienungStatus = "FB2-MVP-Capture-WAV nicht gespeichert: Messlauf braucht Start, Stopp und Samples.";
            FuegeDiagnoseHinzu("FB2-MVP", "Capture-WAV", Fb2MvpCaptureBedienungStatus);
            return;
        }

        // The flag is set only for the duration of this save and is reset in finally, even on an
        // early return or an exception. Exceptions from the save are not caught here.
        _fb2MvpCaptureWavSpeichernAngefordert = true;
        try
        {
            var (aufnahme, pruefung) = SpeichereFb2MvpCaptureWavWennMoeglich(startEintrag);
            if (aufnahme is null)
            {
                Fb2MvpCaptureBedienungStatus = "FB2-MVP-Capture-WAV nicht gespeichert: keine prüfbare Aufnahme erzeugt.";
                return;
            }

            Fb2MvpCaptureLetzterWavPfad = aufnahme.WavPfad;
            Fb2MvpCaptureBedienungStatus =
                $"FB2-MVP-Capture-WAV gespeichert: {aufnahme.AudioAufnahmeId}, {aufnahme.SampleAnzahl:N0} Samples, Prüfung {(pruefung?.IstGueltig == true ? "gültig" : "offen")}.";
            _fb2MvpCaptureMesslaufLetzteAktion = "Capture-WAV manuell gespeichert.";
            AktualisiereFb2MvpCaptureWavAufnahmen();
            AktualisiereFb2MvpCaptureWavRxDiagnose();
            AktualisiereFb2MvpLokalenAudiotest();
            AktualisiereFb2MvpAudioSollIst();
            AktualisiereFeldtestKurzstart();
            FuegeDiagnoseHinzu("FB2-MVP", "Capture-WAV", Fb2MvpCaptureBedienungStatus);
        }
        finally
        {
            _fb2MvpCaptureWavSpeichernAngefordert = false;
        }
    }

    [RelayCommand]
    private void AktualisiereFb2MvpCaptureWavAufnahmen()
    {
        // The list is cleared first, so it stays empty when the folder is missing or listing
        // fails.
        Fb2MvpCaptureWavAufnahmen.Clear();
        try
        {
            if (!Directory.Exists(_fb2RxAudioAufnahmeSpeicher.Ordner))
            {
                Fb2MvpCaptureWavVerwaltungStatus = $"FB2-MVP-Capture-WAV-Verwaltung: noch keine Aufnahmen im Ordner {_fb2RxAudioAufnahmeSpeicher.Ordner}.";
                return;
            }

            // Checks every WAV in the folder before sorting, then keeps the 12 newest by last
            // write time. ToArray finishes all file checks before the first row is added.
            foreach (var eintrag in Directory.EnumerateFiles(_fb2RxAudioAufnahmeSpeicher.Ordner, "*.wav")
                         .Select(pfad =>
                         {
                             var info = new FileInfo(pfad);
                             var pruefung = _fb2RxAudioAufnahmeSpeicher.Pruefe(pfad);
                             return new
                             {
                                 info.LastWriteTime,
                                 Zeile = new Fb2MvpCaptureWavAufnahmeZeile(
                                     info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture),
                                     info.Name,
                                     pruefung.IstGueltig ? $"{pruefung.DauerSekunden:0.000} s" : "offen",
                                     pruefung.IstGueltig ? $"{pruefung.SampleAnzahl:N0}" : "0",
                                     pruefung.KannErneutAusgewertetWerden ? "bereit" : pruefung.Meldung,
                                     pfad)
                             };
                         })
                         .OrderByDescending(eintrag => eintrag.LastWriteTime)
                         .Take(12)
                         .Select(eintrag => eintrag.Zeile)
                         .ToArray())
            {
                Fb2MvpCaptureWavAufnahmen.Add(eintrag);
            }

            // Selects the newest row only when nothing is selected yet.
            AusgewaehlteFb2MvpCaptureWavAufnahme ??= Fb2MvpCaptureWavAufnahmen.FirstOrDefault();
            Fb2MvpCaptureWavVerwaltungStatus =
                $"FB2-MVP-Capture-WAV-Verwaltung: {Fb2MvpCaptureWavAufnahmen.Count:N0} Aufnahme(n) sichtbar, Ordner {_fb2RxAudioAufnahmeSpeicher.Ordner}.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or InvalidOperationException)
        {
            Fb2MvpCaptureWavVerwaltungStatus = $"FB2-MVP-Capture-WAV-Verwaltung fehlgeschlagen: {ex.Message}";
            FuegeDiagnoseHinzu("FB2-MVP", "WAV-Liste", Fb2MvpCaptureWavVerwaltungStatus);
        }
    }

    [RelayCommand]
    private void AnalysiereAusgewaehlteFb2MvpCaptureWav()
    {
        var auswahl = AusgewaehlteFb2MvpCaptureWavAufnahme;
        if (auswahl is null)
        {
            Fb2MvpCaptureWavDiagnoseStatus = "FB2-MVP-WAV-RX-Diagnose: keine Capture-WAV ausgewählt.";
            return;
        }

        try
        {
            // Re-checks the chosen file and builds the file record from its result, using the file
            // name without extension as the recording id.
            var pruefung = _fb2RxAudioAufnahmeSpeicher.Pruefe(auswahl.Pfad);
            _fb2MvpLetzteCaptureWavDateien = new Fb2RxAudioAufnahmeDateien(
                Path.GetFileNameWithoutExtension(auswahl.Pfad),
                auswahl.Pfad,
                pruefung.SampleAnzahl,
                pruefung.AbtastrateHz,
                pruefung.DauerSekunden,
                pruefung.SamplePruefsumme);
            _fb2MvpLetzteCaptureWavPruefung = pruefung;
            // The sample checksum is cleared before the RX evaluation runs for the newly loaded
            // file.
            _fb2MvpLetzteCaptureRxSamplePruefsumme = null;
            AktualisiereFb2MvpCaptureWavRxAuswertungWennMoeglich();
            AktualisiereFb2MvpCaptureWavRxDiagnose();
            AktualisiereFb2MvpLokalenAudiotest();
            AktualisiereFb2MvpAudioSollIst();
            AktualisiereFeldtestKurzstart();
            // Logs the diagnosis status as left by the refresh calls above.
            FuegeDiagnoseHinzu("FB2-MVP", "WAV-RX", Fb2MvpCaptureWavDiagnoseStatus);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or FormatException or ArgumentException)
        {
            Fb2MvpCaptureWavDiagnoseStatus = $"FB2-MVP-WAV-RX-Diagnose fehlgeschlagen: {ex.Message}";
            FuegeDiagnoseHinzu("FB2-MVP", "WAV-RX", Fb2MvpCaptureWavDiagnoseStatus);
        }
    }
}
