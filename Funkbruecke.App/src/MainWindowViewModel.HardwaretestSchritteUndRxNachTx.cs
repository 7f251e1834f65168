/*
 * Builds chat packets, resolves the operator's target station, and handles the readiness path for
 * receiving after a transmission, alongside a stepwise hardware practice test. After a transmit
 * run, StelleRxBereitschaftNachTxHer switches on live RX, the channel check and the listen window,
 * and starts the audio input if needed. It then hands over to StelleFb2DauerRxNachTxBereit and
 * reports through AktualisiereRxNachTxStatus. The hardware test runs one step per index through
 * FuehreHardwareTestSchrittAus, results can be stored per index with SetzeHardwareTestSchritt, and
 * AktualisiereHardwareTestBewertung derives the overall status, next action and focus from the
 * step statuses. ErzeugeHardwareTestProtokollText renders this as a text log, while the history
 * methods list saved log files and load a shortened preview.
 */
using System.Text.RegularExpressions;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Convenience overload that always addresses the packet to the control station's call sign.
    /// </summary>
    private Funkbruecke.Core.Kern.FunkbrueckePaket ErzeugeChatPaket(string text)
    {
        return ErzeugeChatPaket(text, LeitstationRufzeichen);
    }

    private Funkbruecke.Core.Kern.FunkbrueckePaket ErzeugeChatPaket(string text, string empfaenger)
    {
        // Creates a version 1 routine chat packet that requires an acknowledgement. The sequence
        // counter is clamped into the ushort range, so a _sequenz of 70000 is sent as 65535 and a
        // negative value is sent as 0, instead of wrapping around.
        return new Funkbruecke.Core.Kern.FunkbrueckePaket(
            Version: 1,
            Typ: PaketTyp.Chat,
            Prioritaet: PaketPrioritaet.Routine,
            Sequenznummer: (ushort)Math.Clamp(_sequenz, 0, ushort.MaxValue),
            Absender: EigenesRufzeichen,
            Empfaenger: empfaenger,
            ZeitstempelUnix: DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            AckErforderlich: true,
            Nutzlast: text,
            PaketId: string.Empty);
    }

    /// <summary>
    /// Liefert das technisch adressierte Ziel: eingegebenes Rufzeichen oder ALLE als Voreinstellung.
    /// </summary>
    private string ErmittleBedienzielRufzeichen()
    {
        // Trimmed and upper-cased, so " abc " becomes "ABC". A null, empty or blank input falls
        // through to the broadcast call sign.
        var bedienerzweck = MeshZielRufzeichen?.Trim().ToUpperInvariant();
        if (!string.IsNullOrWhiteSpace(bedienerzweck))
        {
            return bedienerzweck;
        }

        return BroadcastRufzeichen;
    }

    private double ErmittleFb2RxFrequenzKorrekturHz()
    {
        // Normalises the target again so that the comparisons below work on the same form as the
        // keys of _fb2NachbarModi.
        var ziel = NormalisiereRufzeichen(ErmittleBedienzielRufzeichen(), string.Empty);
        // No correction is applied when the target is not one specific neighbour: a blank result,
        // broadcast, the own station, or a station without a recorded mode all return 0 Hz.
        if (string.IsNullOrWhiteSpace(ziel) ||
            ziel.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase) ||
            ziel.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase) ||
            !_fb2NachbarModi.TryGetValue(ziel, out var nachbarModus))
        {
            return 0d;
        }

        // A missing deviation counts as 0. The result is limited to ±180 Hz, so a recorded 250 Hz
        // is applied as 180 Hz and -300 Hz as -180 Hz.
        return Math.Clamp(nachbarModus.FrequenzAbweichungHz ?? 0d, -180d, 180d);
    }

    /// <summary>
    /// The checks run in a fixed order: broadcast is accepted before the pattern is tried, then the
    /// pattern check runs, then the own-station check. hinweis is set on every return path, so
    /// callers can always show it.
    /// </summary>
    private bool IstGueltigesEinfachZiel(string ziel, out string hinweis)
    {
        if (ziel.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            hinweis = "Rundruf an ALLE";
            return true;
        }

        // The match must cover the whole input. A call sign found inside longer text, for example
        // with trailing characters, matches only partly and is rejected.
        var treffer = NachversuchRufzeichenRegex.Match(ziel);
        if (!treffer.Success || !treffer.Value.Equals(ziel, StringComparison.OrdinalIgnoreCase))
        {
            hinweis = "kein gültiges Rufzeichen";
            return false;
        }

        // The own station is only rejected after it has passed the pattern, so a malformed own
        // call sign reports the pattern error instead.
        if (ziel.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            hinweis = "Ziel darf nicht die eigene Station sein";
            return false;
        }

        hinweis = "Ziel plausibel";
        return true;
    }

    private MeshRoute? ErmittleEinfachRoute(string ziel)
    {
        // No route is computed to the own station. Callers must handle null, which may also come
        // from the route calculator.
        if (ziel.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // One timestamp is taken and used both for building the links and for the route
        // calculation, so both parts work from the same moment.
        var zeitpunkt = DateTimeOffset.UtcNow;
        return MeshRoutenRechner.BerechneRoute(
            EigenesRufzeichen,
            ziel,
            ErzeugeMeshLinks(zeitpunkt),
            zeitpunkt);
    }

    private Fb2AudioIoPfadLage ErzeugeFb2AudioIoPfadLage()
    {
        // Output readiness is reported only from the output selection, so AudioAusgangBereit
        // always equals AudioAusgangGewaehlt here. The sample rate is fixed at 48000.
        return new Fb2AudioIoPfadLage(
            AudioEingangGewaehlt: AusgewaehlterAudioEingang is not null,
            AudioAusgangGewaehlt: AusgewaehlterAudioAusgang is not null,
            AudioEingangAktiv: AudioEingangAktiv,
            AudioAusgangBereit: AusgewaehlterAudioAusgang is not null,
            DauerRxAktiv: Fb2DauerRxAktiv,
            Abtastrate: 48000);
    }

    private bool IstFb2AudioIoPfadBereit()
    {
        // The path counts as ready only when all five flags are true. Continuous RX being off is
        // enough to make it not ready.
        var lage = ErzeugeFb2AudioIoPfadLage();
        return lage.AudioEingangGewaehlt &&
               lage.AudioAusgangGewaehlt &&
               lage.AudioEingangAktiv &&
               lage.AudioAusgangBereit &&
               lage.DauerRxAktiv;
    }

    private void StelleRxBereitschaftNachTxHer()
    {
        // Bedienung A bleibt PTT-frei: diese Schaltung macht nur die vorhandenen
        // RX-/Kanaltore sichtbar und verwendet weder CAT-PTT noch TransmitterController.
        var vorbereitungen = new List<string>();
        // Each gate is switched on only if it is off, and only then recorded. The final report
        // therefore lists just what this call changed.
        if (!LiveZweiFskRxAktiv)
        {
            LiveZweiFskRxAktiv = true;
            vorbereitungen.Add("Live-RX aktiviert");
        }

        if (!KanalFreiPruefungAktiv)
        {
            KanalFreiPruefungAktiv = true;
            vorbereitungen.Add("Kanalprüfung aktiviert");
        }

        if (!Fb1HorchfensterAktiv)
        {
            Fb1HorchfensterAktiv = true;
            vorbereitungen.Add("FB1-Horchfenster aktiviert");
        }

        // The audio input is already running, so no device is started. Continuous RX is then
        // prepared directly.
        if (AudioEingangAktiv)
        {
            DemodulatorStatus = "Live-RX bereit: Sendemotor ist fertig.";
            StelleFb2DauerRxNachTxBereit();
            AktualisiereRxNachTxStatus(vorbereitungen, "Audio-RX war bereits aktiv.");
            return;
        }

        // Without a selected input, the gates stay switched on but no audio is started, and
        // continuous RX is not touched.
        if (AusgewaehlterAudioEingang is null)
        {
            DemodulatorStatus = "Live-RX bereit, aber kein Audioeingang ausgewählt.";
            AktualisiereRxNachTxStatus(vorbereitungen, "Kein Audioeingang gewählt; RX/Kanalwache bleiben vorbereitet.");
            return;
        }

        try
        {
            // The flags and button text are set only after StarteEingang returns. If it throws,
            // AudioEingangAktiv stays false and the catch block reports the failure.
            _audioDienst.StarteEingang(AusgewaehlterAudioEingang.Nummer);
            AudioEingangAktiv = true;
            AudioEingangSchaltflaechenText = "Audio stoppen";
            DemodulatorStatus = "Live-RX nach TX automatisch gestartet.";
            StelleFb2DauerRxNachTxBereit();
            AktualisiereRxNachTxStatus(vorbereitungen, "Audio-RX wurde nach TX automatisch gestartet.");
            FuegeAudioMonitorHinzu("RX", "Start", DemodulatorStatus);
        }
        catch (Exception fehler)
        {
            // The gates switched on above remain on after a failed start. The report still goes
            // through AktualisiereRxNachTxStatus, so the RX status fields reflect the failure.
            DemodulatorStatus = $"RX-Start nach TX fehlgeschlagen: {fehler.Message}";
            AktualisiereRxNachTxStatus(vorbereitungen, DemodulatorStatus);
            FuegeDiagnoseHinzu("Audio", "Fehler", DemodulatorStatus);
        }
    }

    private void AktualisiereRxNachTxStatus(IReadOnlyList<string> vorbereitungen, string detail)
    {
        // With an empty list the text is "keine Zusatzschaltung nötig". Otherwise the entries are
        // joined, for example "Live-RX aktiviert, Kanalprüfung aktiviert".
        var aktionen = vorbereitungen.Count == 0
            ? "keine Zusatzschaltung nötig"
            : string.Join(", ", vorbereitungen);
        // Full readiness needs audio input, channel check, listen window and continuous RX all
        // active, with PTT off. Any single missing condition yields the "prüfen" state.
        var bereitFuerRxNachTx = AudioEingangAktiv &&
                                 KanalFreiPruefungAktiv &&
                                 Fb1HorchfensterAktiv &&
                                 Fb2DauerRxAktiv &&
                                 !PttAktiv;
        EinfachRxStatus = bereitFuerRxNachTx
            ? "RX nach TX: vollständig bereit."
            : "RX nach TX: vorbereitet, Audio-I/O prüfen.";
        EinfachRxDetail = $"{detail} {aktionen}. Audio-RX {(AudioEingangAktiv ? "aktiv" : "offen")}, Kanalprüfung {(KanalFreiPruefungAktiv ? "aktiv" : "offen")}, FB2-Vor-TX-Horchfenster {(Fb1HorchfensterAktiv ? "aktiv" : "offen")}, FB2-Dauer-RX {(Fb2DauerRxAktiv ? "aktiv" : "offen")}.";
        EinfachRxNaechsteAktion = bereitFuerRxNachTx
            ? "Auf OK, Wiederholen oder neue FB2-Rahmen warten; der Nutzer muss keine Sendetaste drücken."
            : "Audioeingang und FB2-Dauer-RX aktivieren, bevor die nächste Automatiksendung freigegeben wird.";

        // The event is logged only after EinfachRxDetail has been set, so the log entry carries
        // this call's text. The channel status and automation flow are refreshed afterwards.
        FuegeFb2LiveEreignisHinzu(
            quelle: "RX nach TX",
            status: bereitFuerRxNachTx ? "bereit" : "prüfen",
            detail: EinfachRxDetail);
        AktualisiereKanalFreiStatus();
        AktualisiereFb2DirektAutomatikAblauf("RX nach TX");
    }

    /// <summary>
    /// Startet nach einem abgeschlossenen Sendemotor-Lauf nur den Auswertedurchlauf
    /// und zeigt den FB2-Dauer-RX-Status sichtbar an.
    /// </summary>
    private void StelleFb2DauerRxNachTxBereit()
    {
        // Nothing happens without running audio, while PTT is keyed, or while the transmit engine
        // runs. Both the internal flag and the property are checked for the engine.
        if (!AudioEingangAktiv ||
            PttAktiv ||
            _sendemotorLaeuftIntern ||
            SendemotorLaeuft)
        {
            return;
        }

        // Continuous RX is switched only while it is off, and only when the operation release
        // allows it.
        if (!Fb2DauerRxAktiv &&
            ErzeugeFb2MvpBetriebsfreigabeErgebnis().BereitFuerDauerRx)
        {
            SchalteFb2DauerRx();
        }

        // The flag is read again after the possible switch. If the release was denied, no
        // evaluation is scheduled. The evaluation is forced rather than left to its own timing.
        if (Fb2DauerRxAktiv)
        {
            PlaneFb2DauerRxAuswertung(erzwinge: true);
        }
    }

    /// <summary>
    /// Maps a step index to its check. Index 0 needs no hardware. Any index outside 0–13, including
    /// negative ones, yields an OK result with "Keine weiteren Schritte".
    /// </summary>
    private async Task<HardwareTestErgebnis> FuehreHardwareTestSchrittAus(int index)
    {
        return index switch
        {
            0 => new HardwareTestErgebnis("OK", $"App läuft mit Version {SoftwareVersion}; Menü und Test-Tab sind erreichbar."),
            1 => PruefeCatPortPlausibilitaet(),
            2 => await PruefeCatVerbindungAsync(),
            3 => await PruefeDataUsbPfadAsync(),
            4 => await PruefeCatStatuslesenAsync(),
            5 => await PruefePttOffPfadAsync(),
            6 => PruefeAudioPlausibilitaet(),
            7 => await PruefeAudioEingangAsync(),
            8 => await PruefeTestTonNachFreigabeAsync(),
            9 => await PruefeZweiFskNachFreigabeAsync(),
            10 => StarteKanalUndVorFb2HorchfensterFuerHardwareTest(),
            11 => await PruefeFb2MvpSendeauftragStatusAsync(),
            12 => PruefeFb2AutomatikBereitAsync(),
            13 => PruefeFb2DirektFehlerfallStatusAsync(),
            _ => new HardwareTestErgebnis("OK", "Keine weiteren Schritte.")
        };

        HardwareTestErgebnis PruefeCatPortPlausibilitaet()
        {
            // The port list is refreshed first. The status is OK even when zero ports are found,
            // since only the count is reported.
            AktualisiereCatPorts();
            var status = "OK";
            return new HardwareTestErgebnis(status, $"{VerfuegbareCatPorts.Count} CAT-Port(s) verfügbar.");
        }

        async Task<HardwareTestErgebnis> PruefeCatVerbindungAsync()
        {
            // A connection attempt is made only when disconnected. The result is decided by
            // reading CatVerbunden again afterwards, so a failed attempt gives a warning.
            if (!CatVerbunden)
            {
                await VerbindeOderTrenneCat();
            }

            return CatVerbunden
                ? new HardwareTestErgebnis("OK", $"FT-991A per CAT verbunden: {AusgewaehlterCatPort}.")
                : new HardwareTestErgebnis("Warnung", "CAT ist noch nicht verbunden. Port, Baudrate und USB-Kabel prüfen.");
        }

        async Task<HardwareTestErgebnis> PruefeDataUsbPfadAsync()
        {
            // DATA-USB needs a CAT connection. The step reports OK once SetzeDataUsb completes
            // without throwing.
            if (!CatVerbunden)
            {
                return new HardwareTestErgebnis("Warnung", "DATA-USB übersprungen: CAT ist nicht verbunden.");
            }

            await SetzeDataUsb();
            return new HardwareTestErgebnis("OK", "DATA-USB wurde gesetzt.");
        }

        async Task<HardwareTestErgebnis> PruefeCatStatuslesenAsync()
        {
            if (!CatVerbunden)
            {
                return new HardwareTestErgebnis("Warnung", "Statuslesen übersprungen: CAT ist nicht verbunden.");
            }

            // The status is read first, so the frequency and mode shown in the result come from
            // this read.
            await LeseCatStatusInternAsync();
            var status = "OK";
            return new HardwareTestErgebnis(status, $"Status gelesen: {FrequenzAnzeige}, {BetriebsartAnzeige}.");
        }

        async Task<HardwareTestErgebnis> PruefePttOffPfadAsync()
        {
            // PTT off is sent unconditionally, whether or not CAT is connected.
            await PttAus();
            return new HardwareTestErgebnis("OK", "PTT-Aus-Pfad geprüft, Watchdog bereit.");
        }

        HardwareTestErgebnis PruefeAudioPlausibilitaet()
        {
            // As with the ports, the result is OK for any device count, including none.
            AktualisiereAudioGeraete();
            var status = "OK";
            return new HardwareTestErgebnis(status, $"{AudioEingaenge.Count} Eingang/Eingänge, {AudioAusgaenge.Count} Ausgang/Ausgänge gefunden.");
        }

        async Task<HardwareTestErgebnis> PruefeAudioEingangAsync()
        {
            if (AusgewaehlterAudioEingang is null)
            {
                return new HardwareTestErgebnis("Warnung", "Kein Audioeingang ausgewählt.");
            }

            // The input is toggled only while inactive, so an already running input is never
            // stopped here. The result is then read back from AudioEingangAktiv.
            if (!AudioEingangAktiv)
            {
                StarteStoppeAudioEingang();
            }

            return AudioEingangAktiv
                ? new HardwareTestErgebnis("OK", $"Audioeingang aktiv: {AusgewaehlterAudioEingang.Name}.")
                : new HardwareTestErgebnis("Warnung", "Audioeingang konnte nicht gestartet werden.");
        }

        async Task<HardwareTestErgebnis> PruefeTestTonNachFreigabeAsync()
        {
            // The explicit output release is checked before the device selection. PTT is switched
            // off before the tone, and an error is recognised only by the "Audio-Fehler:" prefix
            // in AudioStatus.
            if (!HardwareTestAudioAusgabeFreigegeben)
            {
                return new HardwareTestErgebnis("Sperre", "Testton gesperrt: Audioausgabe bewusst freigeben, VOX ausschalten und PTT-Aus prüfen.");
            }

            if (AusgewaehlterAudioAusgang is null)
            {
                return new HardwareTestErgebnis("Warnung", "Kein Audioausgang ausgewählt.");
            }

            await PttAus();
            await SpieleTestton();
            return AudioStatus.StartsWith("Audio-Fehler:", StringComparison.OrdinalIgnoreCase)
                ? new HardwareTestErgebnis("Fehler", AudioStatus)
                : new HardwareTestErgebnis("OK", "Testton wurde ohne CAT-PTT ausgegeben.");
        }

        async Task<HardwareTestErgebnis> PruefeZweiFskNachFreigabeAsync()
        {
            if (!HardwareTestAudioAusgabeFreigegeben)
            {
                return new HardwareTestErgebnis("Sperre", "2-FSK gesperrt: Audioausgabe bewusst freigeben, Kanal prüfen und PTT-Aus bestätigen.");
            }

            if (AusgewaehlterAudioAusgang is null)
            {
                return new HardwareTestErgebnis("Warnung", "2-FSK übersprungen: kein Audioausgang ausgewählt.");
            }

            await PttAus();
            await SendeZweiFskTest();
            // The outcome is read from AudioStatus. Any text containing "gesperrt" turns the
            // result into a warning.
            return AudioStatus.Contains("gesperrt", StringComparison.OrdinalIgnoreCase)
                ? new HardwareTestErgebnis("Warnung", AudioStatus)
                : new HardwareTestErgebnis("OK", "2-FSK-Paket wurde ohne CAT-PTT über Audio ausgegeben.");
        }

        HardwareTestErgebnis StarteKanalUndVorFb2HorchfensterFuerHardwareTest()
        {
            // Both gates are switched on even when PTT is active. The Sperre result then reports
            // the block, but the gates stay on.
            KanalFreiPruefungAktiv = true;
            Fb1HorchfensterAktiv = true;
            AktualisiereKanalFreiStatus();
            return PttAktiv
                ? new HardwareTestErgebnis("Sperre", "Horchfenster gesperrt: PTT ist aktiv.")
                : new HardwareTestErgebnis("OK", $"Kanalprüfung und FB1-Horchfenster aktiv. FB2-Auto-RX: {(Fb2DauerRxAktiv ? "aktiv" : "bereit, aber nicht gestartet")}. {KanalFreiStatus}");
        }

        async Task<HardwareTestErgebnis> PruefeFb2MvpSendeauftragStatusAsync()
        {
            // The readiness flag is read after the check has finished, so it reflects this run.
            await PruefeFb2MvpSendeauftrag();
            return _fb2MvpLetzterSendeauftragBereit ? new HardwareTestErgebnis("OK", $"FB2-Trockenauftrag bereit: {Fb2MvpSendeauftragStatus}") : new HardwareTestErgebnis("Warnung", $"FB2-Trockenauftrag noch nicht bereit: {Fb2MvpSendeauftragStatus}");
        }

        HardwareTestErgebnis PruefeFb2AutomatikBereitAsync()
        {
            // Prepares reception and the channel, refreshes the send release, and then the
            // automation flow. A Sperre result is returned while PTT is active.
            StelleAutomatikEmpfangUndKanalBereit();
            AktualisiereEinfachSendefreigabe();
            AktualisiereFb2DirektAutomatikAblauf("Windows-/FT-991A-Praxistest");
            return PttAktiv
                ? new HardwareTestErgebnis("Sperre", "Automatikprüfung gesperrt: PTT ist aktiv, RX-nach-TX kann nicht sicher bewertet werden.")
                : new HardwareTestErgebnis("OK", $"Automatikpfad geprüft: {EinfachFb2SendemotorPraxisStatus} RX {(AudioEingangAktiv ? "aktiv" : "bereit")}, Kanalwache {(KanalFreiPruefungAktiv ? "aktiv" : "offen")}, FB1-Horchfenster {(Fb1HorchfensterAktiv ? "aktiv" : "offen")}.");
        }

        HardwareTestErgebnis PruefeFb2DirektFehlerfallStatusAsync()
        {
            PruefeFb2DirektFehlerfaelle();
            // OK depends on the fault-help text containing "keine blockierenden". Any other text
            // gives a warning with the detail.
            return EinfachFb2FehlerhilfeStatus.Contains("keine blockierenden", StringComparison.OrdinalIgnoreCase)
                ? new HardwareTestErgebnis("OK", "Praxistest-Protokoll kann gespeichert werden; Abbruchregel bleibt manuell.")
                : new HardwareTestErgebnis("Warnung", $"Vor Protokollfreigabe prüfen: {EinfachFb2FehlerhilfeDetail}");
        }
    }

    private void SetzeHardwareTestSchritt(int index, string status, string ergebnis)
    {
        // Indices outside the list are ignored silently.
        if (index < 0 || index >= HardwareTestSchritte.Count)
        {
            return;
        }

        // The record is copied with the new status and result and replaces the list element, so
        // the item at this index becomes a new instance.
        HardwareTestSchritte[index] = HardwareTestSchritte[index] with
        {
            Status = status,
            Ergebnis = ergebnis
        };
    }

    private string ErzeugeHardwareTestProtokollText()
    {
        // The assessment is refreshed first so that the overall status, next action and focus
        // lines below are current.
        AktualisiereHardwareTestBewertung();
        // Statuses are compared case-insensitively. A status outside the listed values falls into
        // no bucket, so the four counts can add up to less than the number of steps.
        var abgeschlossen = HardwareTestSchritte.Count(schritt => IstHardwareStatus(schritt.Status, "OK"));
        var warnungen = HardwareTestSchritte.Count(schritt => IstHardwareStatus(schritt.Status, "Warnung"));
        var blockiert = HardwareTestSchritte.Count(schritt =>
            IstHardwareStatus(schritt.Status, "Sperre") || IstHardwareStatus(schritt.Status, "Fehler"));
        var offen = HardwareTestSchritte.Count(schritt =>
            IstHardwareStatus(schritt.Status, "offen") || IstHardwareStatus(schritt.Status, "bereit") || IstHardwareStatus(schritt.Status, "läuft"));

        var text = new StringBuilder();
        text.AppendLine("FunkBrücke Windows-/FT-991A-Praxistest-Protokoll");
        text.AppendLine($"Zeit: {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz}");
        text.AppendLine($"Version: {SoftwareVersion}");
        text.AppendLine($"Station: {EigenesRufzeichen}");
        text.AppendLine($"Frequenz: {FrequenzAnzeige}");
        text.AppendLine($"Betriebsart: {BetriebsartAnzeige}");
        text.AppendLine($"Profil: {AusgewaehltesProfil?.ProfilName ?? ProfilName}");
        text.AppendLine($"CAT: {(CatVerbunden ? $"verbunden {AusgewaehlterCatPort} mit {AusgewaehlteBaudrate} Baud" : "nicht verbunden")}");
        text.AppendLine($"PTT: {(PttAktiv ? "aktiv - Sperre" : "aus")}");
        text.AppendLine($"Audioeingang: {AusgewaehlterAudioEingang?.Name ?? "kein Audioeingang gewählt"}");
        text.AppendLine($"Audioausgang: {AusgewaehlterAudioAusgang?.Name ?? "kein Audioausgang gewählt"}");
        text.AppendLine($"Audioausgabe freigegeben: {(HardwareTestAudioAusgabeFreigegeben ? "ja, bewusst" : "nein, gesperrt")}");
        text.AppendLine($"Kanalprüfung: {KanalFreiStatus}");
        text.AppendLine($"FB1-Horchfenster: {Fb1HorchfensterStatus}");
        text.AppendLine();
        text.AppendLine($"Gesamtstatus: {HardwareTestStatus}");
        text.AppendLine($"Zählung: {abgeschlossen}/{HardwareTestSchritte.Count} OK, {warnungen} Warnung(en), {blockiert} Sperre/Fehler, {offen} offen");
        text.AppendLine($"Nächste Aktion: {HardwareTestNaechsteAktion}");
        text.AppendLine($"Fokus: {HardwareTestFokusStatus}");
        text.AppendLine($"Fokus-Detail: {HardwareTestFokusDetail}");
        text.AppendLine($"Sicherheitsregel: {HardwareTestSicherheitsregel}");
        text.AppendLine();
        text.AppendLine("Prüfschritte");
        foreach (var schritt in HardwareTestSchritte)
        {
            text.AppendLine($"{schritt.Nummer}. {schritt.Name}");
            text.AppendLine($"  Status: {schritt.Status}");
            text.AppendLine($"  Ergebnis: {schritt.Ergebnis}");
            text.AppendLine($"  Nachweis: {schritt.Nachweis}");
            text.AppendLine($"  Abbruchregel: {schritt.Abbruchregel}");
            text.AppendLine($"  Nächste Aktion: {schritt.NaechsteAktion}");
        }

        text.AppendLine();
        text.AppendLine("Diagnose-Auszug");
        // Only the first twelve diagnosis entries are included.
        foreach (var zeile in Diagnose.Take(12))
        {
            text.AppendLine($"- {zeile.Bereich}: {zeile.Status} · {zeile.Meldung}");
        }

        text.AppendLine();
        text.AppendLine("Hinweis: Dieses Protokoll dokumentiert einen Praxistest. Es erteilt keine automatische Sendefreigabe.");
        text.AppendLine("Copyright © 2026 Max Muster, kontakt@muster.example");
        return text.ToString();
    }

    private void AktualisiereHardwareTestProtokollHistorieIntern(string? bevorzugterPfad = null)
    {
        // The previous selection is saved before the list is cleared, so it can be restored after
        // reloading. An explicit path takes precedence.
        var bisherigerPfad = bevorzugterPfad ?? AusgewaehltesHardwareTestProtokoll?.Pfad;
        HardwareTestProtokollHistorie.Clear();
        try
        {
            var ordner = ErmittleHardwareTestProtokollOrdner();
            // A missing folder leaves the history empty and clears the selection and the preview.
            if (!Directory.Exists(ordner))
            {
                AusgewaehltesHardwareTestProtokoll = null;
                HardwareTestProtokollVorschau = "noch kein Praxistest-Protokoll geladen";
                HardwareTestProtokollHistorieStatus = $"Praxistest-Protokoll-Historie: noch keine Protokolle im Ordner {ordner}.";
                return;
            }

            // The size is shown in KiB with one decimal place, so 3072 bytes give "3.0 KiB" (the
            // separator depends on culture). The timestamp format yyyy-MM-dd HH:mm:ss sorts
            // chronologically as text, so the newest twelve files are kept.
            var zeilen = Directory.EnumerateFiles(ordner, "ft-991a-praxistest-*.txt")
                .Select(pfad =>
                {
                    var info = new FileInfo(pfad);
                    return new HardwareTestProtokollZeile(
                        info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture),
                        info.Name,
                        $"{info.Length / 1024d:0.0} KiB",
                        pfad);
                })
                .OrderByDescending(zeile => zeile.Zeitpunkt)
                .Take(12)
                .ToArray();
            foreach (var zeile in zeilen)
            {
                HardwareTestProtokollHistorie.Add(zeile);
            }

            // The previous file is restored by a case-insensitive path match. If it is gone, the
            // newest entry is selected, or null if none exist.
            AusgewaehltesHardwareTestProtokoll = HardwareTestProtokollHistorie.FirstOrDefault(protokoll =>
                                               string.Equals(protokoll.Pfad, bisherigerPfad, StringComparison.OrdinalIgnoreCase))
                                           ?? HardwareTestProtokollHistorie.FirstOrDefault();
            HardwareTestProtokollHistorieStatus = $"Praxistest-Protokoll-Historie: {HardwareTestProtokollHistorie.Count:N0} Protokoll(e) sichtbar.";
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException or ArgumentException)
        {
            HardwareTestProtokollHistorieStatus = $"Praxistest-Protokoll-Historie fehlgeschlagen: {exc.Message}";
            FuegeDiagnoseHinzu("Praxistest", "Fehler", HardwareTestProtokollHistorieStatus);
        }
    }

    private void LadeHardwareTestProtokollVorschau(string pfad)
    {
        try
        {
            var text = File.ReadAllText(pfad, Encoding.UTF8);
            // Long logs are cut to 2200 characters plus a line break and "...". A 5000-character
            // file therefore shows only its first 2200 characters.
            HardwareTestProtokollVorschau = text.Length <= 2200 ? text : $"{text[..2200]}{Environment.NewLine}...";
            HardwareTestProtokollHistorieStatus = $"Praxistest-Protokoll-Historie: {Path.GetFileName(pfad)} geladen.";
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException or ArgumentException)
        {
            HardwareTestProtokollVorschau = $"Protokoll konnte nicht geladen werden: {exc.Message}";
            HardwareTestProtokollHistorieStatus = HardwareTestProtokollVorschau;
            FuegeDiagnoseHinzu("Praxistest", "Fehler", HardwareTestProtokollHistorieStatus);
        }
    }

    private void AktualisiereHardwareTestBewertung(string? letztesErgebnis = null)
    {
        var bewertung = Ft991aPraxistestPlan.Bewerte(HardwareTestSchritte.Select(schritt => schritt.Status));
        HardwareTestStatus = string.IsNullOrWhiteSpace(letztesErgebnis)
            ? bewertung.Meldung
            : $"{bewertung.Meldung} Letztes Ergebnis: {letztesErgebnis}";
        // Steps are picked in priority order: Sperre or Fehler, then bereit, then offen, then
        // Warnung. Steps that are OK, "läuft" or have any other status are never picked, which
        // gives the completion message when none of the four groups remain.
        var naechsterSchritt = HardwareTestSchritte.FirstOrDefault(schritt => IstHardwareStatus(schritt.Status, "Sperre") || IstHardwareStatus(schritt.Status, "Fehler"))
                               ?? HardwareTestSchritte.FirstOrDefault(schritt => IstHardwareStatus(schritt.Status, "bereit"))
                               ?? HardwareTestSchritte.FirstOrDefault(schritt => IstHardwareStatus(schritt.Status, "offen"))
                               ?? HardwareTestSchritte.FirstOrDefault(schritt => IstHardwareStatus(schritt.Status, "Warnung"));
        HardwareTestNaechsteAktion = naechsterSchritt is null
            ? "Praxistest vollständig durchlaufen. Ergebnisse im Test-Tab und in der Diagnose sichern."
            : $"Nächster Schritt: {naechsterSchritt.Nummer} {naechsterSchritt.Name}. {naechsterSchritt.NaechsteAktion}";
        // The focus is determined by the plan, and its stored result is looked up by step number.
        // When no step has that number, the result line is left out.
        var fokus = Ft991aPraxistestPlan.ErmittleFokus(HardwareTestSchritte.Select(schritt => schritt.Status));
        var fokusErgebnis = HardwareTestSchritte
            .FirstOrDefault(schritt => schritt.Nummer == fokus.Nummer)?.Ergebnis;
        HardwareTestFokusStatus = fokus.Art == "Fertig"
            ? "Praxistest-Fokus: vollständig, Protokoll sichern."
            : $"Praxistest-Fokus: {fokus.Art} · Schritt {fokus.Nummer} {fokus.Name} · Status {fokus.Status}.";
        // The null entry for a missing result is filtered out, so no empty "Ergebnis:" part
        // appears.
        HardwareTestFokusDetail = string.Join(" ", new[]
        {
            string.IsNullOrWhiteSpace(fokusErgebnis) ? null : $"Ergebnis: {fokusErgebnis}",
            $"Nachweis: {fokus.Nachweis}",
            $"Nächste Aktion: {fokus.NaechsteAktion}",
            $"Abbruchregel: {fokus.Abbruchregel}"
        }.Where(text => !string.IsNullOrWhiteSpace(text)));
        HardwareTestSicherheitsregel = HardwareTestAudioAusgabeFreigegeben
            ? "Audioausgabe ist bewusst freigegeben. Vor Testton/2-FSK: VOX aus, PTT aus, Audiopegel niedrig und möglichst Dummy Load verwenden."
            : "Audioausgabe ist gesperrt. Testton und 2-FSK werden erst nach bewusster Freigabe ausgegeben.";
    }

    /// <summary>
    /// Case-insensitive equality. A null status matches only a null comparison value.
    /// </summary>
    private static bool IstHardwareStatus(string? status, string vergleich)
    {
        return string.Equals(status, vergleich, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sperre and Fehler are the statuses counted as blocking, as in the counts and the next-step
    /// choice above.
    /// </summary>
    private static bool IstBlockierenderHardwareStatus(string? status)
    {
        return IstHardwareStatus(status, "Sperre") || IstHardwareStatus(status, "Fehler");
    }
}
