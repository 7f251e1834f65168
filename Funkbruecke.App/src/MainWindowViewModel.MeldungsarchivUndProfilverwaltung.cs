/*
 * Command handlers on the main window view model, covering several areas. They open the
 * capture-WAV folder and save or list FB2-MVP dry-run logs, step through a local audio test, and
 * play a test tone or a framed 2-FSK test packet. They also search and export the FB1 message
 * archive off the UI thread, save, load, import and export profiles, and run the send-engine loop.
 * Every handler reports its outcome in a status property, and most add a diagnose entry, catching
 * exceptions instead of letting them reach the UI. Archive refreshes share a request counter and a
 * debounced dispatcher loop, so only the newest search fills the list. The send engine uses a
 * guard flag and a finally block that releases PTT and restores RX.
 */
#pragma warning disable CS8632
using System;
using System.Buffers.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [RelayCommand]
    private void OeffneFb2MvpCaptureWavOrdner()
    {
        try
        {
            // The folder is created first so the shell has something to open even before any WAV
            // was saved; CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(_fb2RxAudioAufnahmeSpeicher.Ordner);
            // UseShellExecute lets the operating system open the folder with its default handler;
            // without it Process.Start would try to run the directory as a program.
            Process.Start(new ProcessStartInfo
            {
                FileName = _fb2RxAudioAufnahmeSpeicher.Ordner,
                UseShellExecute = true
            });
            Fb2MvpCaptureWavVerwaltungStatus = $"FB2-MVP-Capture-WAV-Ordner geöffnet: {_fb2RxAudioAufnahmeSpeicher.Ordner}.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or Win32Exception)
        {
            // Win32Exception is caught so that a missing shell association only changes the status
            // text; exception types not listed here still propagate.
            Fb2MvpCaptureWavVerwaltungStatus = $"FB2-MVP-Capture-WAV-Ordner kann nicht geöffnet werden: {_fb2RxAudioAufnahmeSpeicher.Ordner}. {ex.Message}";
        }
    }

    [RelayCommand]
    private void SpeichereFb2MvpGeraeteTrockenlaufProtokoll()
    {
        try
        {
            var ordner = ErmittleFb2MvpTrockenlaufProtokollOrdner();
            Directory.CreateDirectory(ordner);
            // The invariant-culture yyyyMMdd-HHmmss stamp makes file names sort in time order, but
            // two saves within the same second target the same name and the second overwrites the
            // first.
            var zeitstempel = DateTimeOffset.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            var dateiPfad = Path.Combine(ordner, $"fb2-mvp-trockenlauf-{zeitstempel}.txt");
            File.WriteAllText(dateiPfad, ErzeugeFb2MvpGeraeteTrockenlaufProtokollText(), Encoding.UTF8);
            // The path is kept in a field for the other dry-run views, so it is set only after the
            // write succeeded.
            _fb2MvpLetztesTrockenlaufProtokollPfad = dateiPfad;
            Fb2MvpGeraeteTrockenlaufProtokollStatus = $"FB2-MVP-Geräte-Trockenlauf-Protokoll gespeichert: {Path.GetFileName(dateiPfad)}.";
            // Both refreshes run after the file exists, so the assistant and the history list
            // already see the new log.
            AktualisiereFb2MvpFt991aTrockenlaufAssistent();
            AktualisiereFb2MvpTrockenlaufProtokollHistorie();
            FuegeDiagnoseHinzu("FB2-MVP", "Trockenlauf", Fb2MvpGeraeteTrockenlaufProtokollStatus);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or InvalidOperationException)
        {
            Fb2MvpGeraeteTrockenlaufProtokollStatus = $"FB2-MVP-Geräte-Trockenlauf-Protokoll fehlgeschlagen: {ex.Message}";
            FuegeDiagnoseHinzu("FB2-MVP", "Trockenlauf", Fb2MvpGeraeteTrockenlaufProtokollStatus);
        }
    }

    [RelayCommand]
    private void AktualisiereFb2MvpTrockenlaufProtokollHistorie()
    {
        // The list is cleared before the try, so a failed read leaves it empty rather than showing
        // stale entries.
        Fb2MvpTrockenlaufProtokollHistorie.Clear();
        try
        {
            var ordner = ErmittleFb2MvpTrockenlaufProtokollOrdner();
            if (!Directory.Exists(ordner))
            {
                Fb2MvpTrockenlaufProtokollHistorieStatus = $"FB2-MVP-Trockenlauf-Protokoll-Historie: noch keine Protokolle im Ordner {ordner}.";
                return;
            }

            // The pattern matches only the names written by
            // SpeichereFb2MvpGeraeteTrockenlaufProtokoll; other text files in the folder are
            // ignored.
            var protokolle = Directory.EnumerateFiles(ordner, "fb2-mvp-trockenlauf-*.txt")
                .Select(pfad =>
                {
                    var info = new FileInfo(pfad);
                    // Size is shown in KiB with one decimal, for example 1536 bytes gives 1.5 in
                    // the current culture's number format. The year-first timestamp string is what
                    // the next line sorts on.
                    return new Fb2MvpTrockenlaufProtokollZeile(info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture), info.Name, $"{info.Length / 1024.0:0.0} KiB", pfad);
                })
                .OrderByDescending(zeile => zeile.Zeitpunkt)
                .Take(12)
                .ToArray();

            foreach (var protokoll in protokolle)
            {
                Fb2MvpTrockenlaufProtokollHistorie.Add(protokoll);
            }

            // An existing selection is left as it is; the first row is picked only when nothing
            // was selected.
            AusgewaehltesFb2MvpTrockenlaufProtokoll ??= Fb2MvpTrockenlaufProtokollHistorie.FirstOrDefault();
            Fb2MvpTrockenlaufProtokollHistorieStatus = $"FB2-MVP-Trockenlauf-Protokoll-Historie: {Fb2MvpTrockenlaufProtokollHistorie.Count:N0} Protokoll(e) sichtbar.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            Fb2MvpTrockenlaufProtokollHistorieStatus = $"FB2-MVP-Trockenlauf-Protokoll-Historie fehlgeschlagen: {ex.Message}";
        }
    }

    [RelayCommand]
    private void OeffneAusgewaehltesFb2MvpTrockenlaufProtokoll()
    {
        // The selection is read once so the rest of the method works on one row even if the
        // binding changes it.
        var protokoll = AusgewaehltesFb2MvpTrockenlaufProtokoll;
        if (protokoll is null)
        {
            Fb2MvpTrockenlaufProtokollHistorieStatus = "FB2-MVP-Trockenlauf-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = protokoll.Pfad,
                UseShellExecute = true
            });
            Fb2MvpTrockenlaufProtokollHistorieStatus = $"FB2-MVP-Trockenlauf-Protokoll geöffnet: {protokoll.Dateiname}.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or Win32Exception)
        {
            Fb2MvpTrockenlaufProtokollHistorieStatus = $"FB2-MVP-Trockenlauf-Protokoll kann nicht geöffnet werden: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task FuehreFb2MvpLokalenAudiotestNaechstenSchrittAus()
    {
        // State is refreshed first so the checks below see the current device selection and flags.
        AktualisiereFb2MvpLokalenAudiotest();
        if (AusgewaehlterAudioAusgang is null)
        {
            Fb2MvpLokalerAudiotestStatus = "FB2-MVP-Lokaler-Audiotest wartet: zuerst Audioausgang wählen.";
            return;
        }

        if (AusgewaehlterAudioEingang is null)
        {
            Fb2MvpLokalerAudiotestStatus = "FB2-MVP-Lokaler-Audiotest wartet: zuerst Audioeingang wählen.";
            return;
        }

        // Each call performs at most one step and returns. First comes playing FB2 test audio,
        // then capturing a WAV, then evaluating it, so repeated clicks walk through the sequence.
        if (!_fb2MvpLokaleAudioausgabeAusgefuehrt)
        {
            // Test audio is enabled right before playing it. The status text states that this path
            // runs without PTT.
            Fb2TestaudioFreigegeben = true;
            Fb2MvpLokalerAudiotestStatus = "FB2-MVP-Lokaler-Audiotest startet sicheres FB2-Testaudio ohne PTT.";
            await FuehreFb2TestaudioAus(ErmittleAusgewaehltenFb2LaborModus());
            AktualisiereFb2MvpLokalenAudiotest();
            AktualisiereFb2MvpAudioSollIst();
            return;
        }

        // The second step needs a capture result whose WAV path ends in .wav, compared
        // case-insensitively; a null result or another extension stops here.
        if (_fb2MvpLetzteCaptureWavDateien is null || !_fb2MvpLetzteCaptureWavDateien.WavPfad.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
        {
            Fb2MvpLokalerAudiotestStatus = "FB2-MVP-Lokaler-Audiotest: als nächstes Capture-Messlauf starten, stoppen und WAV speichern.";
            return;
        }

        // Evaluation and diagnosis run only while the captured WAV is not yet marked as loaded;
        // the two status refreshes follow so the test view reflects the outcome.
        if (!_fb2MvpLetzteCaptureWavGeladen)
        {
            AktualisiereFb2MvpCaptureWavRxAuswertungWennMoeglich();
            AktualisiereFb2MvpCaptureWavRxDiagnose();
            AktualisiereFb2MvpLokalenAudiotest();
            AktualisiereFb2MvpAudioSollIst();
            return;
        }

        // Reached only when audio was played and a loaded WAV exists; saving the dry-run log is
        // left to its own command.
        Fb2MvpLokalerAudiotestStatus = "FB2-MVP-Lokaler-Audiotest: alle lokalen Schritte sind durchlaufen; Trockenlauf-Protokoll speichern.";
    }

    [RelayCommand]
    private void SpeichereFb2MvpFunknaeheVorpruefungBeleg()
    {
        try
        {
            // The pre-check is refreshed before writing so the saved file reflects current values
            // rather than the last displayed ones.
            AktualisiereFb2MvpFunknaeheVorpruefung();
            var ordner = ErmittleFb2MvpFunknaeheBelegOrdner();
            Directory.CreateDirectory(ordner);
            var zeitstempel = DateTimeOffset.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            // Same second-resolution naming as the dry-run log, so saves within one second
            // overwrite each other.
            var dateiPfad = Path.Combine(ordner, $"fb2-mvp-funknaehe-vorpruefung-{zeitstempel}.txt");
            File.WriteAllText(dateiPfad, ErzeugeFb2MvpFunknaeheVorpruefungBelegText(), Encoding.UTF8);
            Fb2MvpFunknaeheVorpruefungStatus = $"FB2-MVP-Funknähe-Vorprüfung gespeichert: {Path.GetFileName(dateiPfad)}.";
            FuegeDiagnoseHinzu("FB2-MVP", "Funknähe", Fb2MvpFunknaeheVorpruefungStatus);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or InvalidOperationException)
        {
            // On failure only the status text changes; a diagnose entry is written only on
            // success.
            Fb2MvpFunknaeheVorpruefungStatus = $"FB2-MVP-Funknähe-Vorprüfung fehlgeschlagen: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task SpieleTestton()
    {
        // Without an output device nothing is played; the hint goes to the status text and to the
        // diagnose list.
        if (AusgewaehlterAudioAusgang is null)
        {
            AudioStatus = "Kein Audioausgang ausgewählt.";
            FuegeDiagnoseHinzu("Audio", "Hinweis", AudioStatus);
            return;
        }

        try
        {
            AudioStatus = $"Testton läuft über {AusgewaehlterAudioAusgang.Name}.";
            FuegeAudioMonitorHinzu("Ausgang", "1000 Hz", AudioStatus);
            // The device number, 1000 and 1.5 are passed to the audio service; the monitor entry
            // above labels the tone as 1000 Hz.
            await _audioDienst.SpieleTesttonAsync(AusgewaehlterAudioAusgang.Nummer, 1000, 1.5);
            AudioStatus = "Testton beendet.";
        }
        catch (Exception ex)
        {
            AudioStatus = $"Audio-Fehler: {ex.Message}";
            FuegeDiagnoseHinzu("Audio", "Fehler", ex.Message);
            FuegeAudioMonitorHinzu("Ausgang", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private async Task SendeZweiFskTest()
    {
        if (AusgewaehlterAudioAusgang is null)
        {
            AudioStatus = "Kein Audioausgang ausgewählt.";
            FuegeDiagnoseHinzu("Modem", "Hinweis", AudioStatus);
            return;
        }

        try
        {
            // A blank send text falls back to a fixed test string; otherwise the text is trimmed.
            var text = string.IsNullOrWhiteSpace(SendeText) ? "N0CALL FUNKBRUECKE TEST" : SendeText.Trim();
            // The sequence counter is advanced before the packet is built and is not rolled back
            // if the channel check below blocks sending.
            _sequenz++;
            var paket = ErzeugeChatPaket(text);
            var kodiertesPaket = FunkbrueckePaketCodec.Kodiere(paket);
            // The channel must be reported free before any audio is produced; the request carries
            // the framed text, the packet's sequence number and empty trailing fields.
            var kanalpruefung = await PruefeKanalFreiVorSendungAsync(new SendeAuftrag(
                "2-FSK-Test",
                LeitstationRufzeichen,
                $"Sequenz {paket.Sequenznummer}",
                "Prüfung",
                kodiertesPaket.RahmenText,
                true,
                paket.Sequenznummer,
                "",
                "",
                ""));
            // A blocked channel ends the test without archiving or ARQ registration, so nothing is
            // recorded as sent.
            if (!kanalpruefung.Frei)
            {
                AudioStatus = $"2-FSK-Test gesperrt: {kanalpruefung.Meldung}";
                FuegeDiagnoseHinzu("Kanalprüfung", "Sperre", AudioStatus);
                return;
            }

            LetzterPaketRahmen = kodiertesPaket.RahmenText;
            // The checksum is shown as four uppercase hex digits with leading zeros, for example
            // 255 becomes 00FF.
            PaketStatus = $"2-FSK sendet FB1 Sequenz {paket.Sequenznummer}, CRC {kodiertesPaket.Pruefsumme:X4}.";
            // Samples are generated at 48000 samples per second from the frame text, the baud rate
            // and the mark and space frequencies.
            var samples = _modem.ErzeugeGerahmteAudioSamples(kodiertesPaket.RahmenText, ModemBaudrate, MarkFrequenzHz, SpaceFrequenzHz, 48000);
            AudioStatus = $"2-FSK-Test läuft: Präambel, {kodiertesPaket.RahmenText.Length} Rahmenzeichen, {ModemBaudrate} Baud.";
            FuegeAudioMonitorHinzu("Modem", "2-FSK", AudioStatus);
            FuegeDiagnoseHinzu("Modem", "TX-Audio", $"2-FSK-Testsignal mit Präambel, Mark {MarkFrequenzHz:0} Hz und Space {SpaceFrequenzHz:0} Hz ausgegeben.");
            await _audioDienst.SpieleSamplesAsync(AusgewaehlterAudioAusgang.Nummer, samples);
            // Archiving and ARQ registration happen only after playback returned; if playback
            // throws, the packet is neither archived nor tracked.
            ArchivierePaket(paket, kodiertesPaket.RahmenText, "TX", "2-FSK-Test gesendet");
            RegistriereArqPaket(paket, kodiertesPaket.RahmenText);
            AudioStatus = "2-FSK-Test beendet.";
        }
        catch (Exception ex)
        {
            AudioStatus = $"Modem-/Audio-Fehler: {ex.Message}";
            FuegeDiagnoseHinzu("Modem", "Fehler", ex.Message);
            FuegeAudioMonitorHinzu("Modem", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private void PruefeArqJetzt()
    {
        // Runs the ARQ window check immediately, passing true, instead of waiting for its regular
        // trigger.
        PruefeArqFenster(true);
    }

    [RelayCommand]
    private async Task AktualisiereMeldungsarchiv()
    {
        // Each call takes a new request number, which is later used to drop results from calls
        // that were overtaken.
        var anfrage = ++_meldungsarchivAnfrageZaehler;
        // The search text is captured once so the background query and the staleness check use the
        // same value.
        var suchtext = ArchivSuchtext;
        try
        {
            // Resetting the due time to MinValue lets the debounced loop in
            // PlaneMeldungsarchivAktualisierung see that a refresh has started; any plan made
            // after this point sets a later time and causes another pass.
            _meldungsarchivAktualisierungFaelligAb = DateTimeOffset.MinValue;
            MeldungsarchivStatus = string.IsNullOrWhiteSpace(suchtext)
                ? "FB1-Meldungsarchiv wird im Hintergrund geladen."
                : $"FB1-Meldungsarchiv sucht im Hintergrund nach „{suchtext}“.";

            // The store is queried on the thread pool with up to 120 hits plus a total count, so
            // disk access does not block the UI thread.
            var ergebnis = await Task.Run(() =>
            {
                var eintraege = _fb1ArchivSpeicher.Suche(suchtext, 120);
                var gesamt = _fb1ArchivSpeicher.Zaehle();
                return (eintraege, gesamt);
            });

            var (eintraege, gesamt) = ergebnis;
            // Results are discarded if another refresh started or the search text changed
            // meanwhile. For example, request 3 finishes after request 4 began, so 4 ≠ 3 and the
            // list is left for request 4.
            if (anfrage != _meldungsarchivAnfrageZaehler || !string.Equals(suchtext, ArchivSuchtext, StringComparison.Ordinal))
            {
                return;
            }

            Meldungsarchiv.Clear();
            foreach (var eintrag in eintraege)
            {
                // Only the local time of day is shown; the date part of the timestamp is dropped.
                Meldungsarchiv.Add(new Fb1ArchivZeile(
                    eintrag.Zeitpunkt.ToLocalTime().ToString("HH:mm:ss"),
                    eintrag.Richtung,
                    eintrag.Sequenznummer.ToString(),
                    eintrag.Absender,
                    eintrag.Empfaenger,
                    eintrag.Typ,
                    eintrag.Status,
                    eintrag.Nutzlast));
            }

            // Without a search the total stored count is shown; with a search the hit count, at
            // most 120, is shown next to the total.
            MeldungsarchivStatus = string.IsNullOrWhiteSpace(suchtext)
                ? $"FB1-Meldungsarchiv: {gesamt} Eintrag/Einträge gespeichert."
                : $"FB1-Meldungsarchiv: {Meldungsarchiv.Count} Treffer für „{suchtext}“, {gesamt} Eintrag/Einträge gesamt.";
        }
        catch (Exception ex)
        {
            MeldungsarchivStatus = $"Archivfehler: {ex.Message}";
            FuegeDiagnoseHinzu("Archiv", "Fehler", ex.Message);
        }
    }

    /// <summary>
    /// Bündelt schnelle UI-Zitterbewegungen. Das Archiv ist nur eine Ansicht,
    /// darf aber Empfang, Audio, Ports und Senden nicht durch Plattenzugriffe bremsen.
    /// </summary>
    private void PlaneMeldungsarchivAktualisierung(string status)
    {
        // Every call pushes the due time forward by ArchivAnzeigeVerzoegerungMs, so a burst of
        // calls results in one refresh after the last one.
        _meldungsarchivAktualisierungFaelligAb = DateTimeOffset.UtcNow + TimeSpan.FromMilliseconds(ArchivAnzeigeVerzoegerungMs);
        MeldungsarchivStatus = status;
        // Only one loop exists at a time; further calls just move the deadline that the running
        // loop reads.
        if (_meldungsarchivAktualisierungGeplant)
        {
            return;
        }

        _meldungsarchivAktualisierungGeplant = true;
        // The async lambda runs on the UI thread at background priority; its exceptions are caught
        // inside because nothing awaits it.
        Dispatcher.UIThread.Post(async () =>
        {
            try
            {
                while (true)
                {
                    // The deadline is snapshotted so the check after the refresh can tell whether
                    // a new plan arrived while it ran.
                    var faelligAb = _meldungsarchivAktualisierungFaelligAb;
                    var rest = faelligAb - DateTimeOffset.UtcNow;
                    // After waking, the loop re-reads the deadline. Example with 300 ms: a call at
                    // 0 sets 300 and a call at 200 sets 500, so the loop wakes at 300, waits 200
                    // more and refreshes at 500.
                    if (rest > TimeSpan.Zero)
                    {
                        await Task.Delay(rest);
                        continue;
                    }

                    await AktualisiereMeldungsarchiv();
                    // If no new plan raised the deadline during the refresh, the loop ends;
                    // otherwise it waits again and refreshes once more.
                    if (_meldungsarchivAktualisierungFaelligAb <= faelligAb)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MeldungsarchivStatus = $"Archivaktualisierung fehlgeschlagen: {ex.Message}";
                FuegeDiagnoseHinzu("Archiv", "Fehler", ex.Message);
            }
            finally
            {
                // Clearing the flag in finally lets the next plan start a new loop even after a
                // failure.
                _meldungsarchivAktualisierungGeplant = false;
            }
        }, DispatcherPriority.Background);
    }

    [RelayCommand]
    private async Task ExportiereMeldungsarchiv()
    {
        // The flag is set before the first await, so a second click while an export runs only gets
        // a status message.
        if (_meldungsarchivExportLaeuft)
        {
            MeldungsarchivStatus = "FB1-Meldungsarchiv-Export läuft bereits im Hintergrund.";
            return;
        }

        _meldungsarchivExportLaeuft = true;
        var suchtext = ArchivSuchtext;
        try
        {
            MeldungsarchivStatus = string.IsNullOrWhiteSpace(suchtext)
                ? "FB1-Meldungsarchiv-Export läuft im Hintergrund."
                : $"FB1-Meldungsarchiv-Export für „{suchtext}“ läuft im Hintergrund.";

            var ergebnis = await Task.Run(() =>
            {
                // Export takes up to 500 matching entries, more than the 120 shown in the list,
                // and writes both CSV and HTML through the export store.
                var eintraege = _fb1ArchivSpeicher.Suche(suchtext, 500);
                var exportDateien = _fb1ArchivExportSpeicher.Exportiere(eintraege, suchtext);
                return (exportDateien, eintraege.Count);
            });

            var (exportDateien, anzahl) = ergebnis;
            LetzterArchivExport = $"CSV: {exportDateien.CsvPfad} · HTML: {exportDateien.HtmlPfad}";
            MeldungsarchivStatus = $"FB1-Meldungsarchiv exportiert: {anzahl} Eintrag/Einträge.";
            FuegeDiagnoseHinzu("Archiv", "Export", $"Archivexport gespeichert: {Path.GetFileName(exportDateien.CsvPfad)} und {Path.GetFileName(exportDateien.HtmlPfad)}.");
            // Field test summaries are refreshed because they depend on the latest archive export.
            AktualisiereFeldtestKurzstart();
            AktualisiereFeldtestExportUebersichtGedrosselt();
        }
        catch (Exception ex)
        {
            LetzterArchivExport = $"Archivexport fehlgeschlagen: {ex.Message}";
            MeldungsarchivStatus = $"FB1-Meldungsarchiv-Export fehlgeschlagen: {ex.Message}";
            FuegeDiagnoseHinzu("Archiv", "Fehler", ex.Message);
        }
        finally
        {
            // Reset in finally so a failed export does not block later ones.
            _meldungsarchivExportLaeuft = false;
        }
    }

    [RelayCommand]
    private void SpeichereProfil()
    {
        try
        {
            // The profile is built from current UI values; SpeichereBenannt returns the path it
            // wrote.
            var profil = ErzeugeProfilAusOberflaeche();
            var dateiPfad = _profilSpeicher.SpeichereBenannt(profil);
            // The list is reloaded before selecting, because WaehleProfilInListe can only select a
            // row that is already in the list.
            AktualisiereProfilListe();
            WaehleProfilInListe(dateiPfad);
            ProfilDateiPfad = dateiPfad;
            ProfilStatus = $"Profil „{profil.ProfilName}“ gespeichert: {Path.GetFileName(ProfilDateiPfad)}.";
            AktualisiereStatusKachel("Profil", "gespeichert", profil.ProfilName);
            FuegeDiagnoseHinzu("Profil", "OK", "Profil gespeichert: " + ProfilDateiPfad);
        }
        catch (Exception ex)
        {
            ProfilStatus = "Profil konnte nicht gespeichert werden: " + ex.Message;
            FuegeDiagnoseHinzu("Profil", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private void LadeProfil()
    {
        try
        {
            // A selected list entry wins; otherwise the store's Lade result is used, and null
            // means nothing is stored.
            var profil = AusgewaehltesProfil?.Profil ?? _profilSpeicher.Lade();
            if (profil is null)
            {
                ProfilStatus = "Noch kein gespeichertes Profil vorhanden.";
                FuegeDiagnoseHinzu("Profil", "Hinweis", ProfilStatus);
                return;
            }

            // The path follows the same choice as the profile, the selected entry's file or else
            // the store's DateiPfad.
            var dateiPfad = AusgewaehltesProfil?.DateiPfad ?? _profilSpeicher.DateiPfad;
            UebernehmeProfil(profil, "Profil manuell geladen.");
            // After applying, the profile is written back through Speichere, which is a different
            // call from the named save in SpeichereProfil.
            _profilSpeicher.Speichere(profil);
            ProfilDateiPfad = dateiPfad;
        }
        catch (Exception ex)
        {
            ProfilStatus = "Profil konnte nicht geladen werden: " + ex.Message;
            FuegeDiagnoseHinzu("Profil", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private void AktualisiereProfilListe()
    {
        try
        {
            // The previous path is captured before Clear so the selection can be restored after
            // the list is rebuilt.
            var bisherigerPfad = AusgewaehltesProfil?.DateiPfad;
            GespeicherteProfile.Clear();
            foreach (var profil in _profilSpeicher.LadeProfile())
            {
                GespeicherteProfile.Add(new ProfilAuswahlZeile(profil.ProfilName, profil.DateiPfad, profil.GeaendertAm, profil.Profil));
            }

            // Selection falls back from the same file path, to a case-insensitive match on the
            // current ProfilName, to the first row; an empty list leaves it null.
            AusgewaehltesProfil = GespeicherteProfile.FirstOrDefault(profil => profil.DateiPfad == bisherigerPfad)
                ?? GespeicherteProfile.FirstOrDefault(profil => profil.ProfilName.Equals(ProfilName, StringComparison.OrdinalIgnoreCase))
                ?? GespeicherteProfile.FirstOrDefault();
        }
        catch (Exception ex)
        {
            ProfilStatus = "Profilliste konnte nicht gelesen werden: " + ex.Message;
            FuegeDiagnoseHinzu("Profil", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private void ExportiereProfil()
    {
        try
        {
            var profil = ErzeugeProfilAusOberflaeche();
            // Exportiere returns the written path, and ProfilDateiPfad then points to the export
            // file rather than a stored profile.
            var dateiPfad = _profilSpeicher.Exportiere(profil);
            ProfilDateiPfad = dateiPfad;
            ProfilStatus = $"Profil „{profil.ProfilName}“ exportiert: {Path.GetFileName(dateiPfad)}.";
            FuegeDiagnoseHinzu("Profil", "Export", "Profil exportiert: " + dateiPfad);
        }
        catch (Exception ex)
        {
            ProfilStatus = "Profilexport fehlgeschlagen: " + ex.Message;
            FuegeDiagnoseHinzu("Profil", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private void ImportiereProfil()
    {
        try
        {
            // Only the newest export file is imported; null means none was found, and the export
            // folder is named in the status.
            var ergebnis = _profilSpeicher.ImportiereNeuesteExportdatei();
            if (ergebnis is null)
            {
                ProfilStatus = "Kein Profilimport gefunden. Exportordner: " + _profilSpeicher.ExportOrdner;
                FuegeDiagnoseHinzu("Profil", "Hinweis", ProfilStatus);
                return;
            }

            // The profile is applied first, then the list is reloaded and the copied file at
            // ZielPfad is selected, so the list contains the imported profile.
            UebernehmeProfil(ergebnis.Profil, "Profil importiert.");
            AktualisiereProfilListe();
            WaehleProfilInListe(ergebnis.ZielPfad);
            ProfilDateiPfad = ergebnis.ZielPfad;
            ProfilStatus = $"Profil „{ergebnis.Profil.ProfilName}“ importiert: {Path.GetFileName(ergebnis.QuellePfad)}.";
            FuegeDiagnoseHinzu("Profil", "Import", "Profil importiert: " + ergebnis.QuellePfad);
        }
        catch (Exception ex)
        {
            ProfilStatus = "Profilimport fehlgeschlagen: " + ex.Message;
            FuegeDiagnoseHinzu("Profil", "Fehler", ex.Message);
        }
    }

    /// <summary>
    /// The preset names that ErzeugeProfilVorlage knows; any other name gives the portable preset.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<string> ProfilVorlageOptionen { get; } = ["Heimstation", "Notfunk", "Labor", "UKW6m", "UKW4m", "UKW2m", "UKW70cm", "Portabel"];

    [RelayCommand]
    private void WendeProfilVorlageAn(string vorlage)
    {
        try
        {
            // The preset is only applied to the UI; it is not written to disk until the profile is
            // saved.
            var profil = ErzeugeProfilVorlage(vorlage);
            UebernehmeProfil(profil, "Vorlage " + vorlage + " übernommen.");
            ProfilStatus = "Vorlage " + vorlage + " übernommen. Profil speichern, wenn sie dauerhaft genutzt werden soll.";
        }
        catch (Exception ex)
        {
            ProfilStatus = "Vorlage konnte nicht übernommen werden: " + ex.Message;
            FuegeDiagnoseHinzu("Profil", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private async Task StarteSendemotor()
    {
        // The internal flag blocks a second concurrent run; SendemotorLaeuft is the bound
        // counterpart set alongside it.
        if (_sendemotorLaeuftIntern)
        {
            SendemotorStatus = "Sendemotor läuft bereits.";
            return;
        }

        if (AusgewaehlterAudioAusgang is null)
        {
            SendemotorStatus = "Sendemotor gestoppt: kein Audioausgang ausgewählt.";
            FuegeDiagnoseHinzu("Sendemotor", "Hinweis", SendemotorStatus);
            return;
        }

        // The send-safety check supplies the reason text through its out parameter when sending is
        // not allowed.
        if (!PruefeSendesicherheit(out var sperre))
        {
            SendemotorStatus = $"Sendemotor gesperrt: {sperre}";
            FuegeDiagnoseHinzu("Sendemotor", "Sperre", sperre);
            return;
        }

        // Declared before the try so the finally block can report how many frames were sent.
        var gesendet = 0;
        _sendemotorLaeuftIntern = true;
        SendemotorLaeuft = true;
        SendemotorSchaltflaechenText = "Automatik läuft ...";
        EinfachFb2SendemotorPraxisStatus = "Sendepfad: läuft.";
        EinfachFb2SendemotorPraxisDetail = "Audioausgabe und PTT werden durch den Sendemotor geführt; danach wird RX wiederhergestellt.";
        AktualisiereEinfachFb2QsoAblauf();
        try
        {
            // Frames are sent one at a time until no sendable entry is found or
            // SendeAuftragMitMotorAsync returns false, which stops the loop without counting that
            // frame.
            while (FindeNaechstenSendeauftragIndex() is { } sendeIndex)
            {
                if (!await SendeAuftragMitMotorAsync(sendeIndex, AusgewaehlterAudioAusgang.Nummer))
                {
                    break;
                }

                gesendet++;
            }

            // Zero sent frames means the queue had nothing sendable, which is reported as ready
            // rather than as an error.
            SendemotorStatus = gesendet == 0
                ? "Sendemotor bereit: keine sendefähigen Rahmen in der Warteschlange."
                : $"Sendemotor fertig: {gesendet} Rahmen gesendet, RX-Bereitschaft wieder aktiv.";
            FuegeDiagnoseHinzu("Sendemotor", "OK", SendemotorStatus);
        }
        catch (Exception ex)
        {
            SendemotorStatus = $"Sendemotor-Fehler: {ex.Message}";
            FuegeDiagnoseHinzu("Sendemotor", "Fehler", ex.Message);
            FuegeAudioMonitorHinzu("TX", "Sendemotor", ex.Message);
        }
        finally
        {
            // Abbruch oder Fehler darf den Transceiver nicht im PTT-Zustand lassen.
            await SetzePttFuerSendemotorAsync(false);
            // Both running flags are cleared only after PTT has been released.
            SendemotorLaeuft = false;
            _sendemotorLaeuftIntern = false;
            // RX readiness is restored on every exit path, including errors and early breaks.
            StelleRxBereitschaftNachTxHer();
            SendemotorSchaltflaechenText = "Automatik prüfen";
            EinfachFb2SendemotorPraxisStatus = gesendet == 0
                ? "Sendepfad: bereit, keine sendefähigen Rahmen."
                : $"Sendepfad: fertig, {gesendet} Rahmen gesendet.";
            EinfachFb2SendemotorPraxisDetail = gesendet == 0
                ? "Nachricht vorbereiten oder Warteschlange prüfen."
                : "RX-Bereitschaft wurde nach dem Senden wiederhergestellt; auf OK oder Wiederholen hören.";
            AktualisiereEinfachQsoLage();
            // The automatic send-engine scheduler is asked to plan again once this run has
            // finished, with a reason text describing why.
            PlaneAutomatischenSendemotor("Sendemotor fertig");
        }
    }
}
#pragma warning restore CS8632
