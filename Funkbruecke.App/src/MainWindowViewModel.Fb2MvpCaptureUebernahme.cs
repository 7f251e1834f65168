/*
 * Copies the result objects of the FB2 MVP checks and of the field-run steps into view-model state
 * that the window can bind to. Every method here follows the same order: it clears one collection,
 * adds one row per point of the result, then builds a status sentence from the result's flags and
 * counts. Most methods also copy a ready-made summary line as it is. Clearing first means each
 * call replaces what an earlier call showed instead of adding to it. The methods share no state
 * with each other: each one writes only its own collection and string properties.
 */
using Funkbruecke.Core.Kern;
using CommunityToolkit.Mvvm.Input;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Fills the test-run diagnosis display. Each point row also carries the point's Wirkung text,
    /// which the sibling methods leave out. A null argument passes the Clear step and then throws
    /// at diagnose.Punkte, which leaves the list empty.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpTestlaufDiagnose(FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnose diagnose)
    {
        // Clearing before the loop keeps the list in step with diagnose.Punkte. An empty Punkte
        // leaves the list empty rather than showing stale rows.
        FeldtestBetaFolgebelegFb2MvpTestlaufDiagnosePunkte.Clear();
        foreach (var punkt in diagnose.Punkte)
        {
            // The format "00" pads the number to at least two digits, so 3 shows as "03" and 12 as
            // "12". A number of 100 or more is not cut and shows in full, for example "123".
            FeldtestBetaFolgebelegFb2MvpTestlaufDiagnosePunkte.Add(new FeldtestBetaFolgebelegFb2MvpTestlaufDiagnosePunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Wirkung: {punkt.Wirkung} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // The Eingrenzung part shows the name from SchwererBlock only when GruppenlaufEingegrenzt
        // is true. Otherwise it shows "offen", so a filled-in SchwererBlock stays hidden until the
        // group run has been narrowed down.
        FeldtestBetaFolgebelegFb2MvpTestlaufDiagnoseStatus =
            $"{diagnose.Status}: {diagnose.Kurzfassung} Einzeltests {(diagnose.EinzeltestsGruen ? "grün" : "offen")}. Gesamtgruppe {(diagnose.Fb2GesamtgruppeLaeuftLang ? "lang/still" : "normal")}. Eingrenzung {(diagnose.GruppenlaufEingegrenzt ? diagnose.SchwererBlock : "offen")}. Nächste Aktion: {diagnose.NaechsteAktion}";
        // Diagnosezeile is copied as it is, unlike the status above, which this method composes
        // itself.
        FeldtestBetaFolgebelegFb2MvpTestlaufDiagnoseZeile = diagnose.Diagnosezeile;
    }

    /// <summary>
    /// Fills the audio-input capture display. Each point row has the same layout as the diagnosis
    /// rows but without the Wirkung part.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpAudioeingangErfassung(FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung erfassung)
    {
        FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungPunkte.Clear();
        foreach (var punkt in erfassung.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // N0 adds group separators and no decimals in the current culture, so 48000 samples show
        // as "48,000" or "48.000". The format "0.0" keeps one decimal, so 12.34 seconds shows as
        // "12.3". HF getrennt shows "prüfen" instead of "nein" when the flag is false.
        FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungStatus =
            $"{erfassung.Status}: {erfassung.Kurzfassung} Eingang {(erfassung.AudioEingangAktiv ? "aktiv" : "offen")}. Samples {erfassung.ErfassteSamples:N0}. Dauer {erfassung.AufnahmeSekunden:0.0} s. HF getrennt {(erfassung.HfPfadGetrennt ? "ja" : "prüfen")}. Nächste Aktion: {erfassung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungZeile = erfassung.Capturezeile;
    }

    /// <summary>
    /// Fills the capture-to-RX coupling display with point rows built the same way as in the
    /// audio-input method.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureRxKopplung(FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung kopplung)
    {
        FeldtestBetaFolgebelegFb2MvpCaptureRxKopplungPunkte.Clear();
        foreach (var punkt in kopplung.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpCaptureRxKopplungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpCaptureRxKopplungPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Symboltreffer uses N0 and CaptureQualitaetProzent uses one decimal, as in the
        // audio-input status. The TX-lock part writes "ja" or "nein" directly from
        // ProduktiverFb2TxWeiterGesperrt, so "nein" means the flag is false.
        FeldtestBetaFolgebelegFb2MvpCaptureRxKopplungStatus =
            $"{kopplung.Status}: {kopplung.Kurzfassung} Rahmen {(kopplung.Fb2RahmenAusCaptureErkannt ? "erkannt" : "offen")}. Treffer {kopplung.Symboltreffer:N0}. Qualität {kopplung.CaptureQualitaetProzent:0.0} %. Produktiver FB2-TX weiter gesperrt {(kopplung.ProduktiverFb2TxWeiterGesperrt ? "ja" : "nein")}. Nächste Aktion: {kopplung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpCaptureRxKopplungZeile = kopplung.Kopplungszeile;
    }

    /// <summary>
    /// Fills the loopback artifact display. The status shows whether the JSON and WAV artifacts
    /// exist and whether they can be loaded again.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpLoopbackArtefakt(FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt artefakt)
    {
        FeldtestBetaFolgebelegFb2MvpLoopbackArtefaktPunkte.Clear();
        foreach (var punkt in artefakt.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpLoopbackArtefaktPunkte.Add(new FeldtestBetaFolgebelegFb2MvpLoopbackArtefaktPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // JSON and WAV show "offen" when missing, but Wiederladbar shows "nein". Text or tests
        // that look for a single "open" word must allow for both forms.
        FeldtestBetaFolgebelegFb2MvpLoopbackArtefaktStatus =
            $"{artefakt.Status}: {artefakt.Kurzfassung} JSON {(artefakt.JsonArtefaktVorhanden ? "ja" : "offen")}. WAV {(artefakt.WavArtefaktVorhanden ? "ja" : "offen")}. Wiederladbar {(artefakt.WiederLadbar ? "ja" : "nein")}. Nächste Aktion: {artefakt.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpLoopbackArtefaktZeile = artefakt.Artefaktzeile;
    }

    /// <summary>
    /// Fills the guided test-run display. The status reports four steps: safety check, local audio
    /// output, RX detection and export evidence.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpGefuehrterTestlauf(FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf testlauf)
    {
        FeldtestBetaFolgebelegFb2MvpGefuehrterTestlaufPunkte.Clear();
        foreach (var punkt in testlauf.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpGefuehrterTestlaufPunkte.Add(new FeldtestBetaFolgebelegFb2MvpGefuehrterTestlaufPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Each step flag becomes either "ja" or "offen" on its own, so the sentence shows exactly
        // which of the four steps are still missing.
        FeldtestBetaFolgebelegFb2MvpGefuehrterTestlaufStatus =
            $"{testlauf.Status}: {testlauf.Kurzfassung} Sicherheitscheck {(testlauf.SicherheitscheckErledigt ? "ja" : "offen")}. Ausgabe {(testlauf.LokaleAudioausgabeErledigt ? "ja" : "offen")}. RX {(testlauf.RxErkennungErledigt ? "ja" : "offen")}. Export {(testlauf.ExportNachweisBereit ? "ja" : "offen")}. Nächste Aktion: {testlauf.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpGefuehrterTestlaufZeile = testlauf.Ablaufzeile;
    }

    /// <summary>
    /// Fills the device-check preparation display with the selected output and input devices, the
    /// CAT status and the PTT lock.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitung(FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung geraete)
    {
        FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungPunkte.Clear();
        foreach (var punkt in geraete.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // CatStatus is inserted as it is, with a period after it, rather than being mapped from a
        // flag. Whatever text the result supplies appears directly between the input part and the
        // PTT part.
        FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungStatus =
            $"{geraete.Status}: {geraete.Kurzfassung} Ausgang {(geraete.AudioAusgangGewaehlt ? "gewählt" : "offen")}. Eingang {(geraete.AudioEingangGewaehlt ? "gewählt" : "offen")}. {geraete.CatStatus}. PTT {(geraete.PttGesperrt ? "gesperrt" : "prüfen")}. Nächste Aktion: {geraete.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungZeile = geraete.Geraetezeile;
    }

    /// <summary>
    /// Fills the radio-proximity preparation display. The status covers the listening window before
    /// TX, the free-frequency rule and the send-order lock.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitung(FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung funknaehe)
    {
        FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungPunkte.Clear();
        foreach (var punkt in funknaehe.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Sendeauftrag shows "gesperrt" only while SendeauftragWeiterGesperrt is true; otherwise
        // it shows "prüfen".
        FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungStatus =
            $"{funknaehe.Status}: {funknaehe.Kurzfassung} Horchfenster {(funknaehe.VorTxFb1HorchfensterGeplant ? "geplant" : "offen")}. Frequenzregel {(funknaehe.FrequenzFreiRegelAktiv ? "aktiv" : "offen")}. Sendeauftrag {(funknaehe.SendeauftragWeiterGesperrt ? "gesperrt" : "prüfen")}. Nächste Aktion: {funknaehe.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungZeile = funknaehe.Funknaehezeile;
    }

    /// <summary>
    /// Fills the capture measurement-run display. From here through the device dry run, each point
    /// row also carries the point's Grenze text before Nächste Aktion.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureMesslauf(FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf messlauf)
    {
        FeldtestBetaFolgebelegFb2MvpCaptureMesslaufPunkte.Clear();
        foreach (var punkt in messlauf.Punkte)
        {
            // The row layout matches the earlier methods, with "Grenze:" and the point's Grenze
            // placed between Nachweis and Nächste Aktion.
            FeldtestBetaFolgebelegFb2MvpCaptureMesslaufPunkte.Add(new FeldtestBetaFolgebelegFb2MvpCaptureMesslaufPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Grenze: {punkt.Grenze} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Stopp is a nested choice. It shows "ja" once MesslaufGestoppt is true; if not stopped,
        // it shows "läuft" while AudioEingangAktiv is true, else "offen". PTT/HF shows "ja" only
        // when both PttGesperrt and HfAusgangGesperrt are true. If either one is false, it shows
        // "prüfen", so one unlocked path is enough to flag the run.
        FeldtestBetaFolgebelegFb2MvpCaptureMesslaufStatus =
            $"{messlauf.Status}: {messlauf.Kurzfassung} Start {(messlauf.MesslaufGestartet ? "ja" : "offen")}. Stopp {(messlauf.MesslaufGestoppt ? "ja" : messlauf.AudioEingangAktiv ? "läuft" : "offen")}. Samples {messlauf.SampleAnzahl:N0}. PTT/HF gesperrt {(messlauf.PttGesperrt && messlauf.HfAusgangGesperrt ? "ja" : "prüfen")}. Nächste Aktion: {messlauf.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpCaptureMesslaufZeile = messlauf.Messlaufzeile;
    }

    /// <summary>
    /// Fills the capture WAV storage display. The status shows whether the file was written,
    /// whether its check is valid, and whether it can be analysed again.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung(FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung speicherung)
    {
        FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungPunkte.Clear();
        foreach (var punkt in speicherung.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Grenze: {punkt.Grenze} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // The three flags are shown independently. A written but not yet checked WAV reads
        // "geschrieben", then "offen" for Prüfung.
        FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungStatus =
            $"{speicherung.Status}: {speicherung.Kurzfassung} WAV {(speicherung.WavGeschrieben ? "geschrieben" : "offen")}. Prüfung {(speicherung.WavPruefungGueltig ? "gültig" : "offen")}. Wiederanalyse {(speicherung.WavWiederanalyseMoeglich ? "möglich" : "offen")}. Nächste Aktion: {speicherung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungZeile = speicherung.Speicherzeile;
    }

    /// <summary>
    /// Fills the display for the RX evaluation of a captured WAV. The status shows whether the file
    /// was loaded, whether an FB2 frame was detected, the mode, and the quality.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertung(FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung auswertung)
    {
        FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungPunkte.Clear();
        foreach (var punkt in auswertung.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Grenze: {punkt.Grenze} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Modus is inserted as it is. QualitaetProzent keeps one decimal in the current culture,
        // so 12.34 shows as "12.3 %".
        FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungStatus =
            $"{auswertung.Status}: {auswertung.Kurzfassung} WAV {(auswertung.WavGeladen ? "geladen" : "offen")}. Rahmen {(auswertung.Fb2RahmenErkannt ? "erkannt" : "offen")}. Modus {auswertung.Modus}. Qualität {auswertung.QualitaetProzent:0.0} %. Nächste Aktion: {auswertung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungZeile = auswertung.Auswertungszeile;
    }

    /// <summary>
    /// Fills the target-versus-actual comparison for a capture. The status compares the sample
    /// count, the duration and the RX result.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleich(FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich vergleich)
    {
        FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichPunkte.Clear();
        foreach (var punkt in vergleich.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichPunkte.Add(new FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Grenze: {punkt.Grenze} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Samples uses the plural "passen" while Dauer and RX use "passt". Any check on the text
        // must match each word exactly.
        FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichStatus =
            $"{vergleich.Status}: {vergleich.Kurzfassung} Samples {(vergleich.SamplesPassend ? "passen" : "offen")}. Dauer {(vergleich.DauerPassend ? "passt" : "offen")}. RX {(vergleich.RxPassend ? "passt" : "offen")}. Nächste Aktion: {vergleich.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichZeile = vergleich.Vergleichszeile;
    }

    /// <summary>
    /// Fills the FT-991A device-check display with five independent readiness flags: output, input,
    /// CAT, PTT and HF.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpFt991aGeraetecheck(FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck check)
    {
        FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckPunkte.Clear();
        foreach (var punkt in check.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckPunkte.Add(new FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Grenze: {punkt.Grenze} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // PTT shows "aus" and HF shows "gesperrt" only when their flags are true. A false value
        // shows "prüfen" rather than "offen", unlike the three device parts before them.
        FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckStatus =
            $"{check.Status}: {check.Kurzfassung} Ausgang {(check.AudioAusgangBereit ? "bereit" : "offen")}. Eingang {(check.AudioEingangBereit ? "bereit" : "offen")}. CAT {(check.CatLesbar ? "lesbar" : "offen")}. PTT {(check.PttAus ? "aus" : "prüfen")}. HF {(check.HfGesperrt ? "gesperrt" : "prüfen")}. Nächste Aktion: {check.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckZeile = check.Checkzeile;
    }

    /// <summary>
    /// Fills the device dry-run display. The status reports whether the FT-991A is used as the
    /// audio device, and whether output, capture WAV and RX evaluation are done.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpGeraeteTrockenlauf(FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf trockenlauf)
    {
        FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufPunkte.Clear();
        foreach (var punkt in trockenlauf.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufPunkte.Add(new FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Grenze: {punkt.Grenze} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Each of the four flags maps to "ja" or "offen" on its own, in the same order as the
        // dry-run steps in the result.
        FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufStatus =
            $"{trockenlauf.Status}: {trockenlauf.Kurzfassung} FT-991A-Audio {(trockenlauf.Ft991aAlsAudiogeraet ? "ja" : "offen")}. Ausgabe {(trockenlauf.LokaleAudioausgabeErledigt ? "ja" : "offen")}. WAV {(trockenlauf.CaptureWavErledigt ? "ja" : "offen")}. RX {(trockenlauf.RxAuswertungErledigt ? "ja" : "offen")}. Nächste Aktion: {trockenlauf.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufZeile = trockenlauf.Trockenlaufzeile;
    }

    /// <summary>
    /// Fills the radio-proximity decision display. The status shows the decision itself, whether
    /// the FB1 listening window is confirmed, and whether automatic send release is set.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidung(FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung entscheidung)
    {
        FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungPunkte.Clear();
        foreach (var punkt in entscheidung.Punkte)
        {
            FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungPunkte.Add(new FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungPunktZeile(
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis} Grenze: {punkt.Grenze} Nächste Aktion: {punkt.NaechsteAktion}"));
        }

        // Entscheidung is inserted as it is. AutomatischeSendefreigabe writes "ja" or "nein"
        // straight from its flag.
        FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungStatus =
            $"{entscheidung.Status}: {entscheidung.Kurzfassung} Entscheidung {entscheidung.Entscheidung}. FB1-Horchfenster {(entscheidung.Fb1HorchfensterBestaetigt ? "bestätigt" : "offen")}. Automatische Sendefreigabe {(entscheidung.AutomatischeSendefreigabe ? "ja" : "nein")}. Nächste Aktion: {entscheidung.NaechsteAktion}";
        FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungZeile = entscheidung.Entscheidungszeile;
    }

    /// <summary>
    /// Fills the field-run checklist. From here to the end of the file, each row is built from the
    /// point object itself instead of a formatted string, and no summary line is copied.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufAbhakplan(FunkbrueckeBetaFolgebelegFeldlaufAbhakplan abhakplan)
    {
        FeldtestBetaFolgebelegFeldlaufAbhakplan.Clear();
        foreach (var punkt in abhakplan.Punkte)
        {
            // Each point object is handed unchanged to the row type, which decides what the row
            // shows.
            FeldtestBetaFolgebelegFeldlaufAbhakplan.Add(new FeldtestBetaFolgebelegFeldlaufAbhakpunktZeile(punkt));
        }

        // Abhakpunkte and BlockierendePunkte are inserted without number formatting. Feldlauf
        // shows "darf beginnen" only when FeldlaufDarfBeginnen is true, else "wartet".
        FeldtestBetaFolgebelegFeldlaufAbhakplanStatus =
            $"{abhakplan.Status}: {abhakplan.Kurzfassung} Abhakpunkte {abhakplan.Abhakpunkte}, blockierend {abhakplan.BlockierendePunkte}. Feldlauf {(abhakplan.FeldlaufDarfBeginnen ? "darf beginnen" : "wartet")}. FB2-Hinweis {(abhakplan.Fb2HinweisEingebunden ? "eingebunden" : "offen")}. Nächste Aktion: {abhakplan.NaechsteAktion}";
    }

    /// <summary>
    /// Fills the field-run evidence preparation. The status reports the number of preparations, the
    /// number of multi-station text blocks, and whether a multi-station target exists.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufNachweisVorbereitung(FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung vorbereitung)
    {
        FeldtestBetaFolgebelegFeldlaufNachweisVorbereitung.Clear();
        foreach (var punkt in vorbereitung.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufNachweisVorbereitung.Add(new FeldtestBetaFolgebelegFeldlaufNachweisVorbereitungspunktZeile(punkt));
        }

        // Mehrstationsziel shows "bereit" only when HatMehrstationsziel is true. The two counts
        // appear as they are.
        FeldtestBetaFolgebelegFeldlaufNachweisVorbereitungStatus =
            $"{vorbereitung.Status}: {vorbereitung.Kurzfassung} Vorbereitungen {vorbereitung.Vorbereitungen}, Mehrstations-Textbausteine {vorbereitung.MehrstationsVorbereitungen}. Mehrstationsziel {(vorbereitung.HatMehrstationsziel ? "bereit" : "offen")}. Nächste Aktion: {vorbereitung.NaechsteAktion}";
    }

    /// <summary>
    /// Fills the field-run evidence comparison with one row per checked point. The status shows the
    /// confirmed and open multi-station counts.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufNachweisAbgleich(FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich abgleich)
    {
        FeldtestBetaFolgebelegFeldlaufNachweisAbgleich.Clear();
        foreach (var punkt in abgleich.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufNachweisAbgleich.Add(new FeldtestBetaFolgebelegFeldlaufNachweisAbgleichspunktZeile(punkt));
        }

        // Funknachweise shows "vollständig" only when FunknachweiseVollstaendig is true. The open
        // count is shown next to it, so both can be read together.
        FeldtestBetaFolgebelegFeldlaufNachweisAbgleichStatus =
            $"{abgleich.Status}: {abgleich.Kurzfassung} Geprüfte Punkte {abgleich.GeprueftePunkte}, bestätigt {abgleich.BestaetigteMehrstationsNachweise}, offen {abgleich.OffeneMehrstationsNachweise}. Funknachweise {(abgleich.FunknachweiseVollstaendig ? "vollständig" : "offen")}. Nächste Aktion: {abgleich.NaechsteAktion}";
    }

    /// <summary>
    /// Fills the field-run start order. Unlike the other methods, it loops over SchritteListe and
    /// writes the start command to a separate property.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufStartauftrag(FunkbrueckeBetaFolgebelegFeldlaufStartauftrag startauftrag)
    {
        FeldtestBetaFolgebelegFeldlaufStartauftrag.Clear();
        // SchritteListe supplies the rows, while the Schritte value in the status is a separate
        // number from the result. The two are shown side by side without being compared here.
        foreach (var schritt in startauftrag.SchritteListe)
        {
            FeldtestBetaFolgebelegFeldlaufStartauftrag.Add(new FeldtestBetaFolgebelegFeldlaufStartauftragSchrittZeile(schritt));
        }

        // Sendung nach Horchfenster shows "erlaubt" only when DarfSendenNachHorchfenster is true,
        // else "nicht freigegeben". Startauftrag shows "bereit" or "wartet" independently of it.
        FeldtestBetaFolgebelegFeldlaufStartauftragStatus =
            $"{startauftrag.Status}: {startauftrag.Kurzfassung} Schritte {startauftrag.Schritte}, blockierend {startauftrag.BlockierendeSchritte}. Startauftrag {(startauftrag.StartauftragBereit ? "bereit" : "wartet")}, Sendung nach Horchfenster {(startauftrag.DarfSendenNachHorchfenster ? "erlaubt" : "nicht freigegeben")}. Nächste Aktion: {startauftrag.NaechsteAktion}";
        // Startbefehl is copied as it is.
        FeldtestBetaFolgebelegFeldlaufStartauftragBefehl = startauftrag.Startbefehl;
    }

    /// <summary>
    /// Fills the listening-window record. The status shows the check points, the blocking points,
    /// whether the window is free, whether TX is allowed now, and the channel situation.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufHorchfensterbeleg(FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg beleg)
    {
        FeldtestBetaFolgebelegFeldlaufHorchfensterbeleg.Clear();
        foreach (var punkt in beleg.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufHorchfensterbeleg.Add(new FeldtestBetaFolgebelegFeldlaufHorchfensterbelegPunktZeile(punkt));
        }

        // Horchfenster and TX are mapped separately, so the text can show a free window with TX
        // still "gesperrt" if SendenJetztErlaubt is false.
        FeldtestBetaFolgebelegFeldlaufHorchfensterbelegStatus =
            $"{beleg.Status}: {beleg.Kurzfassung} Prüfpunkte {beleg.Pruefpunkte}, blockierend {beleg.BlockierendePunkte}. Horchfenster {(beleg.HorchfensterFrei ? "frei" : "nicht frei")}, TX {(beleg.SendenJetztErlaubt ? "jetzt erlaubt" : "gesperrt")}. Kanallage: {beleg.Kanallage} Nächste Aktion: {beleg.NaechsteAktion}";
    }

    /// <summary>
    /// Fills the send record. The status adds the packet ID, whether the packet matches the field
    /// run, and whether sending it is allowed.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufSendebeleg(FunkbrueckeBetaFolgebelegFeldlaufSendebeleg beleg)
    {
        FeldtestBetaFolgebelegFeldlaufSendebeleg.Clear();
        foreach (var punkt in beleg.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufSendebeleg.Add(new FeldtestBetaFolgebelegFeldlaufSendebelegPunktZeile(punkt));
        }

        // The packet part shows PaketId only when HatPaketRahmen is true, and "fehlt" otherwise,
        // so an ID present without a frame is not shown. Feldlaufpaket and TX are mapped from
        // their own flags, independently of the packet part.
        FeldtestBetaFolgebelegFeldlaufSendebelegStatus =
            $"{beleg.Status}: {beleg.Kurzfassung} Prüfpunkte {beleg.Pruefpunkte}, blockierend {beleg.BlockierendePunkte}. Paket {(beleg.HatPaketRahmen ? beleg.PaketId : "fehlt")}, Feldlaufpaket {(beleg.PaketPasstZumFeldlauf ? "passt" : "prüfen")}, TX {(beleg.PaketSendenErlaubt ? "erlaubt" : "nicht freigegeben")}. Sendelage: {beleg.Sendelage} Nächste Aktion: {beleg.NaechsteAktion}";
    }
}
