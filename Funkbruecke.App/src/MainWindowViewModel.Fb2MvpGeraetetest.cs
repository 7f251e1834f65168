/*
 * Builds a chain of FB2 MVP follow-up evidence records from the view model's current audio,
 * capture and CAT state, and refreshes the observable row collections and status texts for the
 * dry-run, local audio test, target/actual comparison and radio-proximity panels. The evidence
 * builders form a chain: each takes the record of the stage before it or, when given null, builds
 * that stage itself, so calling the last builder with no argument runs every stage from the
 * current state. Each refresh method clears its collection before refilling it, so repeated calls
 * never duplicate rows. The protocol text generator runs four refreshes first because it then
 * reads the properties and collections they set.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// The sample count uses live RX samples first; if there are none, it uses the local audio
    /// output count when that output ran; otherwise it is 0. Duration divides the count by 48000 to
    /// get seconds, so 96000 samples give 2.0 s. With a count of 0 it falls back to the stored
    /// output duration. Capture counts as ready when the input is active or live samples exist,
    /// even if the input has since stopped.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung ErzeugeFeldtestBetaFolgebelegFb2MvpAudioeingangErfassung(
        FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose? diagnose = null)
    {
        var erfasste = _liveRxSamples.Count > 0 ? _liveRxSamples.Count : _fb2MvpLokaleAudioausgabeAusgefuehrt ? _fb2MvpLokaleAudioausgabeSamples : 0;
        var dauer = erfasste > 0 ? erfasste / 48000d : _fb2MvpLokaleAudioausgabeDauerSekunden;
        var eingang = AusgewaehlterAudioEingang?.Name ?? "kein Audioeingang gewählt";
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpAudioeingangErfassung(
            diagnose ?? ErzeugeFeldtestBetaFolgebelegFb2MvpTestlaufDiagnose(),
            AudioEingangAktiv || _liveRxSamples.Count > 0,
            eingang,
            erfasste,
            dauer,
            true);
    }

    /// <summary>
    /// An RX frame counts only when capture is ready and either the last live RX frame text
    /// contains "FB2" (case-insensitive) or local audio output ran. Segments are the sample count
    /// divided by 750 in integer math, clamped to 1..512. So 96000 gives 128, 600 gives 0 and is
    /// raised to 1, and 480000 gives 640 and is capped at 512. Without a frame the count is 0.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureRxKopplung(
        FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung? erfassung = null)
    {
        var aktuelleErfassung = erfassung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpAudioeingangErfassung();
        var rxRahmen = aktuelleErfassung.CaptureBereit && (_letzterLiveRxRahmen.Contains("FB2", StringComparison.OrdinalIgnoreCase) || _fb2MvpLokaleAudioausgabeAusgefuehrt);
        var empfangeneSegmente = rxRahmen ? Math.Max(1, Math.Min(aktuelleErfassung.ErfassteSamples / 750, 512)) : 0;
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpCaptureRxKopplung(aktuelleErfassung, rxRahmen, empfangeneSegmente, 0);
    }

    /// <summary>
    /// The coupling's single readiness flag is passed for all four artifact flags, so they are
    /// either all true or all false.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt ErzeugeFeldtestBetaFolgebelegFb2MvpLoopbackArtefakt(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung? kopplung = null)
    {
        var aktuelleKopplung = kopplung ?? ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureRxKopplung();
        var bereit = aktuelleKopplung.CaptureRxBereit;
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpLoopbackArtefakt(aktuelleKopplung, bereit, bereit, bereit, bereit);
    }

    /// <summary>
    /// Three of the flags passed here are constant true. The local output flag comes from whether
    /// audio was actually played, and the artifact's storage readiness is passed for two separate
    /// flags.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf ErzeugeFeldtestBetaFolgebelegFb2MvpGefuehrterTestlauf(
        FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt? artefakt = null)
    {
        var aktuellesArtefakt = artefakt ?? ErzeugeFeldtestBetaFolgebelegFb2MvpLoopbackArtefakt();
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpGefuehrterTestlauf(
            aktuellesArtefakt,
            true,
            _fb2MvpLokaleAudioausgabeAusgefuehrt,
            aktuellesArtefakt.ArtefaktAblageBereit,
            aktuellesArtefakt.ArtefaktAblageBereit,
            true,
            true);
    }

    /// <summary>
    /// Output, input and CAT readiness come from whether a device is selected and CAT is connected.
    /// Missing devices are reported with the German placeholder names also used elsewhere in this
    /// class.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung ErzeugeFeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitung(
        FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf? testlauf = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpGeraetepruefungVorbereitung(
            testlauf ?? ErzeugeFeldtestBetaFolgebelegFb2MvpGefuehrterTestlauf(),
            AusgewaehlterAudioAusgang is not null,
            AusgewaehlterAudioEingang is not null,
            CatVerbunden,
            AusgewaehlterAudioAusgang?.Name ?? "kein Audioausgang gewählt",
            AusgewaehlterAudioEingang?.Name ?? "kein Audioeingang gewählt");
    }

    /// <summary>
    /// All four proximity flags are passed as constant true; only the device-check record carries
    /// real state.
    /// </summary>
    private FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitung(
        FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung? geraete = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeFolgebelegFb2MvpFunknaeheVorbereitung(
            geraete ?? ErzeugeFeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitung(),
            true,
            true,
            true,
            true);
    }

    /// <summary>
    /// The RX snapshot length is read once and drives both the sample count and the duration at
    /// 48000 samples per second. The stop time shows "läuft" only while the input is active and a
    /// run is flagged; otherwise a missing timestamp shows "offen".
    /// </summary>
    private void AktualisiereFb2MvpCaptureBedienungStatus()
    {
        var samples = ErzeugeFb2AudioRxSnapshot().Length;
        var dauer = samples / 48000d;
        var startZeit = _fb2MvpCaptureMesslaufGestartetAm?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture) ?? "offen";
        var stoppZeit = _fb2MvpCaptureMesslaufGestopptAm?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture)
            ?? (AudioEingangAktiv && _fb2MvpCaptureMesslaufLaeuft ? "läuft" : "offen");
        var bufferZeit = _fb2MvpCaptureLetzterPufferGeleertAm?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture) ?? "nicht geleert";
        // Clamped at zero so the delta never goes negative when the snapshot holds fewer samples
        // than at run start, for example after the buffer was emptied.
        var neueSamples = Math.Max(0, samples - _fb2MvpCaptureMesslaufStartSamples);
        var wav = _fb2MvpLetzteCaptureWavDateien is null ? "WAV offen" : "WAV " + Path.GetFileName(_fb2MvpLetzteCaptureWavDateien.WavPfad);
        Fb2MvpCaptureBedienungZeile = $"Start {startZeit} · Stopp {stoppZeit} · Samples {samples:N0} (+{neueSamples:N0}) · Dauer {dauer:0.000} s · Puffer {bufferZeit} · {wav}";
        Fb2MvpCaptureBedienungStatus = $"FB2-MVP-Capture-Bedienung: {(_fb2MvpCaptureMesslaufLaeuft ? "läuft" : "bereit")}; {_fb2MvpCaptureMesslaufLetzteAktion}. PTT/HF bleiben gesperrt.";
        // Without a capture file record, the previous path stays, so the last known WAV path
        // survives a refresh.
        Fb2MvpCaptureLetzterWavPfad = _fb2MvpLetzteCaptureWavDateien?.WavPfad ?? Fb2MvpCaptureLetzterWavPfad;
    }

    /// <summary>
    /// Rebuilds four diagnosis rows (WAV, modes, frame, quality) from the last capture RX
    /// evaluation fields and sets a one-line summary that the protocol and the local test read.
    /// </summary>
    private void AktualisiereFb2MvpCaptureWavRxDiagnose()
    {
        Fb2MvpCaptureWavRxDiagnose.Clear();

        var pruefung = _fb2MvpLetzteCaptureWavPruefung;
        var dateien = _fb2MvpLetzteCaptureWavDateien;
        var modi = FormatiereFb2LaborModi(ErmittleFb2LaborSuchModi());
        // When no best mode was recorded, the formatted list of all searched modes stands in for
        // the best finding.
        var bester = string.IsNullOrWhiteSpace(_fb2MvpLetzteCaptureRxModus) ? modi : _fb2MvpLetzteCaptureRxModus;
        // The denominator is at least 1, so with 0 hits and 0 deviations the quality is 0 %
        // instead of a division by zero. Example: 30 hits and 10 deviations give 75.0 %.
        var symbolPruefungen = Math.Max(1, _fb2MvpLetzteCaptureRxSymboltreffer + _fb2MvpLetzteCaptureRxSymbolabweichungen);
        // A recognized frame forces 100 % regardless of symbol counts.
        var qualitaet = _fb2MvpLetzteCaptureRxRahmenErkannt
            ? 100.0
            : _fb2MvpLetzteCaptureRxSymboltreffer * 100.0 / symbolPruefungen;
        var erwartung = _fb2LaborRxErwartung is null
            ? "keine RX-Erwartung gesetzt"
            : $"{_fb2LaborRxErwartung.ModusName}, Sequenz {_fb2LaborRxErwartung.Sequenznummer}";

        Fb2MvpCaptureWavRxDiagnose.Add(new Fb2MvpDiagnoseZeile(
            "WAV",
            pruefung?.KannErneutAusgewertetWerden == true ? "bereit" : "offen",
            dateien?.AudioAufnahmeId ?? "keine Aufnahme",
            pruefung?.Meldung ?? "noch keine WAV-Prüfung"));
        Fb2MvpCaptureWavRxDiagnose.Add(new Fb2MvpDiagnoseZeile(
            "Modi",
            "geprüft",
            modi,
            "bester Befund: " + bester));
        Fb2MvpCaptureWavRxDiagnose.Add(new Fb2MvpDiagnoseZeile(
            "Rahmen",
            _fb2MvpLetzteCaptureRxRahmenErkannt ? "erkannt" : "offen",
            _fb2MvpLetzteCaptureRxRahmenErkannt ? "FB2-Rahmen/Link-Bake gefunden" : "kein gültiger FB2-Rahmen",
            $"Symboltreffer {_fb2MvpLetzteCaptureRxSymboltreffer:N0}, Abweichungen {_fb2MvpLetzteCaptureRxSymbolabweichungen:N0}"));
        Fb2MvpCaptureWavRxDiagnose.Add(new Fb2MvpDiagnoseZeile(
            "Qualität",
            _fb2MvpLetzteCaptureRxRahmenErkannt ? "OK" : "prüfen",
            $"{qualitaet:0.0} %",
            "Erwartung: " + erwartung));

        Fb2MvpCaptureWavDiagnoseStatus = $"FB2-MVP-WAV-RX-Diagnose: WAV {(pruefung?.KannErneutAusgewertetWerden == true ? "bereit" : "offen")}, bester Modus {bester}, Rahmen {(_fb2MvpLetzteCaptureRxRahmenErkannt ? "erkannt" : "offen")}, Qualität {qualitaet:0.0} %. ";
    }

    /// <summary>
    /// Six dry-run steps are listed. Step 04 reports "Sperre" while PTT is active, and step 05 is
    /// always "bereit", so the ready count is at least 1. Step 06 becomes ready once a protocol
    /// path has been recorded, and then shows only its file name.
    /// </summary>
    private void AktualisiereFb2MvpFt991aTrockenlaufAssistent()
    {
        Fb2MvpFt991aTrockenlaufAssistentSchritte.Clear();
        var audioausgangGewaehlt = AusgewaehlterAudioAusgang is not null;
        var audioeingangGewaehlt = AusgewaehlterAudioEingang is not null;
        var schritte = new[]
        {
            new Fb2MvpAssistentSchrittZeile("01", "Audioausgabe wählen", audioausgangGewaehlt ? "bereit" : "offen", AusgewaehlterAudioAusgang?.Name ?? "kein Audioausgang gewählt", "FT-991A/USB-Audioausgang auswählen."),
            new Fb2MvpAssistentSchrittZeile("02", "Audioeingang wählen", audioeingangGewaehlt ? "bereit" : "offen", AusgewaehlterAudioEingang?.Name ?? "kein Audioeingang gewählt", "FT-991A/USB-Audioeingang auswählen."),
            new Fb2MvpAssistentSchrittZeile("03", "CAT lesen", CatVerbunden ? "bereit" : "offen", CatVerbunden ? "CAT verbunden: " + AusgewaehlterCatPort : "CAT noch nicht verbunden", "Nur lesen; keine PTT auslösen."),
            new Fb2MvpAssistentSchrittZeile("04", "PTT aus", PttAktiv ? "Sperre" : "bereit", PttAktiv ? "PTT ist aktiv" : "PTT ist aus", "PTT vor jedem Test deaktiviert halten."),
            new Fb2MvpAssistentSchrittZeile("05", "HF gesperrt", "bereit", "Trockenlauf nutzt nur lokalen Audio-/Capture-Pfad", "Kein automatischer FB2-TX."),
            new Fb2MvpAssistentSchrittZeile("06", "Ergebnis übernehmen", string.IsNullOrWhiteSpace(_fb2MvpLetztesTrockenlaufProtokollPfad) ? "offen" : "bereit", string.IsNullOrWhiteSpace(_fb2MvpLetztesTrockenlaufProtokollPfad) ? "noch kein Protokoll" : Path.GetFileName(_fb2MvpLetztesTrockenlaufProtokollPfad), "Trockenlauf-Protokoll speichern.")
        };
        // The array is kept after copying into the collection so the ready count below runs over
        // the same rows.
        foreach (var schritt in schritte)
        {
            Fb2MvpFt991aTrockenlaufAssistentSchritte.Add(schritt);
        }
        // Only the exact status "bereit" counts; "offen" and "Sperre" do not. The denominator is
        // the array length, 6.
        var bereit = schritte.Count(schritt => schritt.Status == "bereit");
        Fb2MvpFt991aTrockenlaufAssistentStatus = $"FB2-MVP-FT-991A-Trockenlauf-Assistent: {bereit}/{schritte.Length} Schritt(e) bereit; PTT/HF bleiben gesperrt.";
    }

    private void AktualisiereFb2MvpFunknaeheCheckliste()
    {
        Fb2MvpFunknaeheCheckliste.Clear();
        var jetzt = DateTimeOffset.Now;
        // The channel is free only with PTT off and either the free-channel check disabled or its
        // lock time already passed. DateTimeOffset compares instants, so mixing local and UTC
        // values here is consistent.
        var kanalFrei = !PttAktiv && (!KanalFreiPruefungAktiv || _fb1KanalGesperrtBis <= DateTimeOffset.UtcNow);
        // This local flag means a valid FB1 frame was heard within the last 30 minutes. It differs
        // from the Fb1HorchfensterAktiv property used in row 02 and turns row 03 into "Sperre".
        // The MinValue check excludes a never-set timestamp.
        var horchfensterAktiv = !string.IsNullOrWhiteSpace(_letztesFb1HorchfensterRahmen)
            && _letztesFb1SignalGehoert != DateTimeOffset.MinValue
            && jetzt - _letztesFb1SignalGehoert <= TimeSpan.FromMinutes(30);
        var punkte = new[]
        {
            new Fb2MvpFunknaeheChecklistenZeile("01", "Frequenz-frei-Prüfung", kanalFrei ? "bereit" : "Sperre", KanalFreiStatus),
            new Fb2MvpFunknaeheChecklistenZeile("02", "FB1-Horchfenster", Fb1HorchfensterAktiv ? "bereit" : "offen", $"Horchfenster {Fb1HorchfensterSekunden} s; nur gültige FB1-Rahmen zählen."),
            new Fb2MvpFunknaeheChecklistenZeile("03", "Bekannte FB1-Signale", horchfensterAktiv ? "Sperre" : "bereit", horchfensterAktiv ? "FB1 gehört von " + _letztesFb1SignalAbsender : "kein aktueller gültiger FB1-Rahmen"),
            new Fb2MvpFunknaeheChecklistenZeile("04", "Testleitung", "manuell", "Testleiter muss Funknähe-Test ausdrücklich beaufsichtigen."),
            new Fb2MvpFunknaeheChecklistenZeile("05", "Gegenstation", "manuell", "geplante Gegenstation: DB0NFB"),
            new Fb2MvpFunknaeheChecklistenZeile("06", "Abbruchregel", "manuell", "Bei Fremdsignal, falschem Modus, falscher Frequenz oder PTT-Unklarheit abbrechen."),
            new Fb2MvpFunknaeheChecklistenZeile("07", "Automatische Sendefreigabe", "gesperrt", "Die Checkliste erzeugt keine automatische FB2-Sendefreigabe.")
        };
        foreach (var punkt in punkte)
        {
            Fb2MvpFunknaeheCheckliste.Add(punkt);
        }
        // Rows 04 to 06 are "manuell" and row 07 is always "gesperrt". Row 07 therefore appears in
        // neither count, so the two counts never add up to all seven rows.
        Fb2MvpFunknaeheChecklisteStatus = $"FB2-MVP-Funknähe-Checkliste: {punkte.Count(punkt => punkt.Status == "bereit"):N0} automatisch bereite Punkte, {punkte.Count(punkt => punkt.Status == "manuell"):N0} manuelle Bestätigung(en), automatische Sendefreigabe gesperrt.";
    }

    /// <summary>
    /// The four refreshes must run before the text is built because the text reads
    /// Fb2MvpCaptureBedienungZeile, Fb2MvpCaptureLetzterWavPfad, Fb2MvpCaptureWavDiagnoseStatus and
    /// both step collections. Without them the protocol would carry stale values. The local audio
    /// test and target/actual panels are not refreshed here.
    /// </summary>
    private string ErzeugeFb2MvpGeraeteTrockenlaufProtokollText()
    {
        AktualisiereFb2MvpCaptureBedienungStatus();
        AktualisiereFb2MvpCaptureWavRxDiagnose();
        AktualisiereFb2MvpFt991aTrockenlaufAssistent();
        AktualisiereFb2MvpFunknaeheCheckliste();
        var text = new StringBuilder();
        text.AppendLine("FunkBrücke FB2-MVP-Geräte-Trockenlauf-Protokoll");
        // The time uses local time with its UTC offset so the protocol records which zone it was
        // written in.
        text.AppendLine($"Zeit: {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz}");
        text.AppendLine($"Version: {ErmittleSoftwareVersion()}");
        text.AppendLine($"Audioausgang: {AusgewaehlterAudioAusgang?.Name ?? "kein Audioausgang gewählt"}");
        text.AppendLine($"Audioeingang: {AusgewaehlterAudioEingang?.Name ?? "kein Audioeingang gewählt"}");
        text.AppendLine($"CAT: {(CatVerbunden ? "verbunden " + AusgewaehlterCatPort : "nicht verbunden")}");
        text.AppendLine($"PTT: {(PttAktiv ? "aktiv - Sperre" : "aus")}");
        text.AppendLine("HF: gesperrt, kein automatischer FB2-TX");
        text.AppendLine($"Capture: {Fb2MvpCaptureBedienungZeile}");
        text.AppendLine($"WAV: {Fb2MvpCaptureLetzterWavPfad}");
        text.AppendLine($"RX: {Fb2MvpCaptureWavDiagnoseStatus}");
        text.AppendLine();
        text.AppendLine("Assistent");
        foreach (var schritt in Fb2MvpFt991aTrockenlaufAssistentSchritte)
        {
            text.AppendLine($"{schritt.Nummer} {schritt.Schritt}: {schritt.Status} · {schritt.Ergebnis} · {schritt.NaechsteAktion}");
        }
        text.AppendLine();
        text.AppendLine("Funknähe-Checkliste");
        foreach (var punkt in Fb2MvpFunknaeheCheckliste)
        {
            text.AppendLine($"{punkt.Nummer} {punkt.Pruefung}: {punkt.Status} · {punkt.Nachweis}");
        }
        text.AppendLine();
        text.AppendLine("Copyright © 2026 Max Mustermann, max@mustermann.example");
        return text.ToString();
    }

    /// <summary>
    /// Loads a saved protocol as UTF-8 into the preview. Text longer than 2400 characters is cut to
    /// its first 2400 and followed by a newline and "...". Only I/O, access and argument errors are
    /// caught; their message becomes both the preview and the history status, and any other
    /// exception propagates.
    /// </summary>
    private void LadeFb2MvpTrockenlaufProtokollVorschau(string pfad)
    {
        try
        {
            var inhalt = File.ReadAllText(pfad, Encoding.UTF8);
            Fb2MvpTrockenlaufProtokollVorschau = inhalt.Length <= 2400 ? inhalt : inhalt[..2400] + Environment.NewLine + "...";
            Fb2MvpTrockenlaufProtokollHistorieStatus = $"FB2-MVP-Trockenlauf-Protokoll-Historie: {Path.GetFileName(pfad)} geladen.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            Fb2MvpTrockenlaufProtokollVorschau = "Protokoll konnte nicht geladen werden: " + ex.Message;
            Fb2MvpTrockenlaufProtokollHistorieStatus = Fb2MvpTrockenlaufProtokollVorschau;
        }
    }

    /// <summary>
    /// Six local-test steps. Step 04 needs both a stop timestamp and a non-empty RX snapshot. Step
    /// 06 has three states: "offen" without a loaded WAV, "bereit" when a frame was recognized,
    /// otherwise "Warnung". Steps 04 and 06 show the capture line and WAV diagnosis status as last
    /// set by their own refresh methods, so those should run first for current text.
    /// </summary>
    private void AktualisiereFb2MvpLokalenAudiotest()
    {
        Fb2MvpLokalerAudiotestSchritte.Clear();
        // A missing WAV check counts as not present.
        var wavVorhanden = _fb2MvpLetzteCaptureWavPruefung?.KannErneutAusgewertetWerden ?? false;
        var schritte = new[]
        {
            new Fb2MvpAssistentSchrittZeile("01", "Audioausgang", AusgewaehlterAudioAusgang is not null ? "bereit" : "offen", AusgewaehlterAudioAusgang?.Name ?? "kein Audioausgang gewählt", "FT-991A-DATA-Audioausgang wählen."),
            new Fb2MvpAssistentSchrittZeile("02", "Audioeingang", AusgewaehlterAudioEingang is not null ? "bereit" : "offen", AusgewaehlterAudioEingang?.Name ?? "kein Audioeingang gewählt", "FT-991A-DATA-Audioeingang wählen."),
            new Fb2MvpAssistentSchrittZeile("03", "Testaudio ohne PTT", _fb2MvpLokaleAudioausgabeAusgefuehrt && _fb2MvpLokaleAudioausgabeFehlerfrei ? "bereit" : "offen", _fb2MvpLokaleAudioausgabeAusgefuehrt ? $"{_fb2MvpLokaleAudioausgabeSamples:N0} Samples, {_fb2MvpLokaleAudioausgabeDauerSekunden:0.000} s" : "noch nicht ausgegeben", "Nur per Knopf ausführen; CAT-PTT bleibt aus."),
            new Fb2MvpAssistentSchrittZeile("04", "Capture", _fb2MvpCaptureMesslaufGestopptAm is not null && ErzeugeFb2AudioRxSnapshot().Length > 0 ? "bereit" : "offen", Fb2MvpCaptureBedienungZeile, "Messlauf starten, hören, stoppen."),
            new Fb2MvpAssistentSchrittZeile("05", "WAV speichern", wavVorhanden ? "bereit" : "offen", _fb2MvpLetzteCaptureWavDateien?.AudioAufnahmeId ?? "keine Capture-WAV", "Capture-WAV manuell speichern."),
            new Fb2MvpAssistentSchrittZeile("06", "RX prüfen", _fb2MvpLetzteCaptureWavGeladen ? _fb2MvpLetzteCaptureRxRahmenErkannt ? "bereit" : "Warnung" : "offen", Fb2MvpCaptureWavDiagnoseStatus, "Ausgewählte WAV erneut analysieren.")
        };
        foreach (var schritt in schritte)
        {
            Fb2MvpLokalerAudiotestSchritte.Add(schritt);
        }
        var bereit = schritte.Count(schritt => schritt.Status == "bereit");
        Fb2MvpLokalerAudiotestStatus = $"FB2-MVP-Lokaler-Audiotest: {bereit}/{schritte.Length} Schritt(e) bereit; keine automatische PTT, keine HF-Aussendung.";
    }

    /// <summary>
    /// Compares the local output ("Soll") with the saved capture WAV ("Ist"). Either side counts as
    /// 0 when absent.
    /// </summary>
    private void AktualisiereFb2MvpAudioSollIst()
    {
        Fb2MvpAudioSollIstZeilen.Clear();
        var loopbackSamples = _fb2MvpLokaleAudioausgabeAusgefuehrt ? _fb2MvpLokaleAudioausgabeSamples : 0;
        var captureSamples = _fb2MvpLetzteCaptureWavDateien?.SampleAnzahl ?? 0;
        var sampleDifferenz = captureSamples - loopbackSamples;
        var loopbackDauer = _fb2MvpLokaleAudioausgabeAusgefuehrt ? _fb2MvpLokaleAudioausgabeDauerSekunden : 0;
        var captureDauer = _fb2MvpLetzteCaptureWavDateien?.DauerSekunden ?? 0;
        var dauerDifferenz = captureDauer - loopbackDauer;
        // Both sides must be non-zero and differ by at most 48000 samples, one second at the rate
        // used above. Example: 96000 against 120000 gives +24000 and passes, while 96000 against
        // 150000 gives +54000 and fails.
        var samplesOk = loopbackSamples > 0 && captureSamples > 0 && Math.Abs(sampleDifferenz) <= 48000;
        // The duration check uses the same one-second tolerance in seconds, again requiring both
        // sides to be positive.
        var dauerOk = loopbackDauer > 0 && captureDauer > 0 && Math.Abs(dauerDifferenz) <= 1.0;
        var rxOk = _fb2MvpLetzteCaptureRxRahmenErkannt;
        // "OK" only when samples, duration and RX all pass. Otherwise "Warnung" if either an
        // output ran or a capture file exists, else "offen" when nothing has happened yet.
        var gesamt = samplesOk && dauerOk && rxOk ? "OK" : _fb2MvpLokaleAudioausgabeAusgefuehrt || _fb2MvpLetzteCaptureWavDateien is not null ? "Warnung" : "offen";

        // The section format prints an explicit sign for non-zero differences and a plain 0 when
        // they match.
        Fb2MvpAudioSollIstZeilen.Add(new Fb2MvpDiagnoseZeile("Samples", samplesOk ? "OK" : "prüfen", $"Soll {loopbackSamples:N0}, Ist {captureSamples:N0}", $"Abweichung {sampleDifferenz:+#;-#;0} Sample(s)."));
        Fb2MvpAudioSollIstZeilen.Add(new Fb2MvpDiagnoseZeile("Dauer", dauerOk ? "OK" : "prüfen", $"Soll {loopbackDauer:0.000} s, Ist {captureDauer:0.000} s", $"Abweichung {dauerDifferenz:+0.000;-0.000;0.000} s."));
        Fb2MvpAudioSollIstZeilen.Add(new Fb2MvpDiagnoseZeile("RX", rxOk ? "OK" : "prüfen", _fb2MvpLetzteCaptureRxRahmenErkannt ? "gültiger FB2-Befund" : "kein gültiger FB2-Befund", Fb2MvpCaptureWavDiagnoseStatus));
        Fb2MvpAudioSollIstZeilen.Add(new Fb2MvpDiagnoseZeile("Gesamt", gesamt, "lokaler FT-991A-Audiopfad", gesamt == "OK" ? "Trockenlauf-Protokoll speichern und Funknähe separat planen." : "Audioausgabe, Capture-WAV und RX-Befund vervollständigen."));
        Fb2MvpAudioSollIstStatus = $"FB2-MVP-Audio-Soll/Ist: Gesamt {gesamt}, Samples {(samplesOk ? "passen" : "prüfen")}, Dauer {(dauerOk ? "passt" : "prüfen")}, RX {(rxOk ? "erkannt" : "offen")}.";
    }

    /// <summary>
    /// Builds five pre-check rows through the helper checks for a free channel and a current valid
    /// FB1 frame; the helper also supplies the status text for row 03. A current FB1 frame marks
    /// row 03 as "Sperre", and row 05 is always "gesperrt".
    /// </summary>
    private void AktualisiereFb2MvpFunknaeheVorpruefung()
    {
        Fb2MvpFunknaeheVorpruefungBelege.Clear();
        var kanalFrei = IstFb2MvpKanalFrei();
        var fb1Rahmen = IstFb2MvpGueltigerFb1RahmenAktuell(out var fb1Status);
        var belege = new[]
        {
            new Fb2MvpFunknaeheChecklistenZeile("01", "Frequenz frei", kanalFrei ? "bereit" : "Sperre", KanalFreiStatus),
            new Fb2MvpFunknaeheChecklistenZeile("02", "FB1-Horchfenster", Fb1HorchfensterAktiv ? "bereit" : "offen", $"Horchfenster {Fb1HorchfensterSekunden} s; RX-Pegel ist nur Anzeige."),
            new Fb2MvpFunknaeheChecklistenZeile("03", "FB1-Rahmen", fb1Rahmen ? "Sperre" : "bereit", fb1Status),
            new Fb2MvpFunknaeheChecklistenZeile("04", "Testleitung", "manuell", "Testleiter muss Gegenstation, Frequenz und Abbruchregel bestätigen."),
            new Fb2MvpFunknaeheChecklistenZeile("05", "TX-Automatik", "gesperrt", "Keine CAT-PTT, keine automatische FB2-Aussendung.")
        };
        foreach (var beleg in belege)
        {
            Fb2MvpFunknaeheVorpruefungBelege.Add(beleg);
        }
        Fb2MvpFunknaeheVorpruefungStatus = $"FB2-MVP-Funknähe-Vorprüfung: Kanal {(kanalFrei ? "frei" : "gesperrt")}, FB1-Rahmen {(fb1Rahmen ? "blockiert" : "nicht aktuell")}, Testleitung manuell.";
    }
}
