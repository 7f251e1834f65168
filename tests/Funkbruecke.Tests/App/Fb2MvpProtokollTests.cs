/*
 * Drives the Test tab of the details window through its buttons, and lays down files with the
 * program's own storage classes wherever a real counter station or sound card would otherwise be
 * needed. Each test opens the window with OeffneDetails and checks the empty case first. It then
 * saves a record, WAV or protocol, refreshes the matching list, selects the row for that file and
 * reads the resulting status text. The storage classes and the window share the data folder below,
 * so a file must be saved before the refresh click that is meant to list it.
 */
using Avalonia.Headless.XUnit;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Speicher;
using Xunit;

using static Funkbruecke.Tests.App.Bedienung;

namespace Funkbruecke.Tests.App;

/// <summary>
/// FB2-MVP protocols, WAV capture and the device dry run in the Test tab of the Details window,
/// run through its buttons as a user would.
/// </summary>
public class Fb2MvpProtokollTests
{
    /// <summary>
    /// The storage classes here and the window's refresh commands must resolve the same folder;
    /// otherwise the saved records would never show up in the history lists.
    /// </summary>
    private static string DatenOrdner => Path.Combine(TestAnwendung.DatenOrdner, "FunkBruecke");

    /// <summary>
    /// Stores a complete QSO record and its acceptance record the way the program's save commands
    /// do after a finished two-station test (which needs a real counter station).
    /// </summary>
    private static (string QsoId, string AbnahmeId) SpeichereAbgeschlossenenFeldtest(ushort sequenznummer)
    {
        // A single timestamp serves both records, so the QSO and acceptance IDs carry the same
        // yyyyMMdd-HHmmss part and every time field agrees. The sequence number is formatted to
        // five digits: 41001 gives SEQ41001, and 7 would give SEQ00007.
        var jetzt = DateTimeOffset.Now;
        var qsoDateien = new Fb2MvpQsoProtokollSpeicher(DatenOrdner).Speichere(new Fb2MvpQsoProtokoll(
            1, jetzt, "test", $"FB2-MVP-QSO-{jetzt:yyyyMMdd-HHmmss}-SEQ{sequenznummer:00000}", "OK", true, true, true,
            "DL1TEST", "DL2TEST", "DL1TEST ↔ DL2TEST", 7_074_000, "7.074.000 Hz", Fb2Betriebsprofil.SsbSchmal,
            Fb2UebertragungsModus.VierFsk, "SSB schmal", "4-FSK", "FB2-MVP-2ST-AUF-" + sequenznummer, sequenznummer,
            "ACK", jetzt, jetzt, jetzt, jetzt, jetzt, "Grün", "Grün", "FB2-MVP-QSO vollständig.", "Abnahme prüfen.", 0,
            [new Fb2MvpQsoProtokollSchritt("01", "Profil und Modus wählen", "bereit", "4-FSK erlaubt.", "weiter")]));
        // The acceptance record refers to the ID, JSON and HTML paths and checksum that the first
        // Speichere call returned, so the QSO record has to be saved first.
        var abnahmeDateien = new Fb2MvpFeldtestAbnahmeProtokollSpeicher(DatenOrdner).Speichere(new Fb2MvpFeldtestAbnahmeProtokoll(
            1, jetzt, "test", $"FB2-MVP-ABNAHME-{jetzt:yyyyMMdd-HHmmss}-SEQ{sequenznummer:00000}", "OK", "Grün", true, true, true, true,
            "DL1TEST", "DL2TEST", "DL1TEST ↔ DL2TEST", 7_074_000, "7.074.000 Hz", Fb2Betriebsprofil.SsbSchmal,
            Fb2UebertragungsModus.VierFsk, "SSB schmal", "4-FSK", "FB2-MVP-2ST-AUF-" + sequenznummer, sequenznummer,
            qsoDateien.ProtokollId, qsoDateien.JsonPfad, qsoDateien.HtmlPfad, qsoDateien.ProtokollPruefsumme,
            "Feldtest-Abnahme grün.", "Bericht erzeugen.", 0,
            [new Fb2MvpFeldtestAbnahmeProtokollPunkt("01", "QSO-Protokoll", "OK", "vorhanden", "keine", true)]));
        // These are the IDs the stores assigned, and the test uses them to find its own rows among
        // any others already in the histories.
        return (qsoDateien.ProtokollId, abnahmeDateien.ProtokollId);
    }

    [AvaloniaFact]
    public void Protokoll_Historien_listen_laden_und_pruefen_gespeicherte_Protokolle()
    {
        var (_, fenster, ansichtModell) = OeffneDetails();
        Klicke(Knopf(fenster, "Abnahme-Protokoll prüfen"));
        // Nothing is selected yet, so the check has no file to read.
        Assert.Equal("Abnahme-Protokoll-Prüfung: keine Datei ausgewählt.", ansichtModell.Fb2MvpFeldtestAbnahmeProtokollPruefung);

        // The records are saved before the two history refreshes so that both lists can pick up
        // the new files.
        var (qsoId, abnahmeId) = SpeichereAbgeschlossenenFeldtest(41001);
        Klicke(Knopf(fenster, "QSO-Protokoll-Historie aktualisieren"));
        Klicke(Knopf(fenster, "Abnahme-Protokoll-Historie aktualisieren"));

        // Assert.Single with a predicate requires exactly one row with this ID, while the list may
        // also hold records from other runs.
        var qsoZeile = Assert.Single(ansichtModell.Fb2MvpQsoProtokollHistorie, zeile => zeile.ProtokollId == qsoId);
        // Setting the selection is enough to fill the preview, which then begins with the protocol
        // ID.
        ansichtModell.AusgewaehltesFb2MvpQsoProtokoll = qsoZeile;
        Assert.StartsWith(qsoId, ansichtModell.Fb2MvpQsoProtokollVorschau);
        var abnahmeZeile = Assert.Single(ansichtModell.Fb2MvpFeldtestAbnahmeProtokollHistorie, zeile => zeile.ProtokollId == abnahmeId);
        ansichtModell.AusgewaehltesFb2MvpFeldtestAbnahmeProtokoll = abnahmeZeile;

        // The same button as at the start now reports OK, because an acceptance row is selected.
        Klicke(Knopf(fenster, "Abnahme-Protokoll prüfen"));
        Assert.StartsWith("Abnahme-Protokoll-Prüfung: OK", ansichtModell.Fb2MvpFeldtestAbnahmeProtokollPruefung);
        Klicke(Knopf(fenster, "Prüffälle simulieren"));
        Assert.StartsWith("FB2-MVP-Abnahme-Protokoll-Prüffälle: OK", ansichtModell.Fb2MvpFeldtestAbnahmeProtokollStatus);
        fenster.Close();
    }

    [AvaloniaFact]
    public void Capture_WAV_wird_gelistet_und_ohne_Soundkarte_analysiert()
    {
        var (_, fenster, ansichtModell) = OeffneDetails();
        // Without a sound card there is no audio input, so a measuring run cannot start.
        Klicke(Knopf(fenster, "Messlauf starten"));
        // Without a sound card no audio input is selected, so the button only reports this and
        // does not start a run.
        Assert.Equal("FB2-MVP-Capture-Messlauf nicht gestartet: kein Audioeingang ausgewählt.", ansichtModell.Fb2MvpCaptureBedienungStatus);

        // An 8-FSK frame written by the capture folder's own WAV writer.
        var sendung = new Fb2LaborUebertragung().ErzeugeTextSendung("DL1TEST", "DL2TEST", "WAV-RX", Fb2UebertragungsModus.AchtFsk, 4711);
        // The returned WavPfad is the value the list row is matched on after the refresh below.
        var dateien = new Fb2RxAudioAufnahmeSpeicher(DatenOrdner).Speichere(
            Fb2SchmalbandAudioRxTestAufzeichnungCodec.ErzeugeAufzeichnung(sendung.Samples, sendung.Abtastrate, true, "Test"),
            4711,
            DateTimeOffset.Now);

        Klicke(Knopf(fenster, "Aufnahmen aktualisieren"));
        // Only the row whose path equals the WAV just saved is selected, whatever else the capture
        // folder holds.
        ansichtModell.AusgewaehlteFb2MvpCaptureWavAufnahme =
            Assert.Single(ansichtModell.Fb2MvpCaptureWavAufnahmen, zeile => zeile.Pfad == dateien.WavPfad);
        Klicke(Knopf(fenster, "Ausgewählte WAV analysieren"));

        // The frame produced by the lab transmission is expected to be found again in the
        // recording.
        Assert.Contains("Rahmen erkannt", ansichtModell.Fb2MvpCaptureWavDiagnoseStatus);
        Assert.Contains(ansichtModell.Fb2MvpCaptureWavRxDiagnose, zeile => zeile.Wert == Path.GetFileNameWithoutExtension(dateien.WavPfad));
        fenster.Close();
    }

    [AvaloniaFact]
    public void Geraete_Trockenlauf_speichert_Protokoll_und_Funknaehe_Beleg()
    {
        var (_, fenster, ansichtModell) = OeffneDetails();

        Klicke(Knopf(fenster, "Trockenlauf-Protokoll speichern"));
        Assert.StartsWith("FB2-MVP-Geräte-Trockenlauf-Protokoll gespeichert: ", ansichtModell.Fb2MvpGeraeteTrockenlaufProtokollStatus);
        // The range drops the fixed prefix and the last character of the status, leaving the file
        // name the history row must match. For example, prefix + "a.txt." would yield "a.txt".
        var dateiname = ansichtModell.Fb2MvpGeraeteTrockenlaufProtokollStatus["FB2-MVP-Geräte-Trockenlauf-Protokoll gespeichert: ".Length..^1];
        ansichtModell.AusgewaehltesFb2MvpTrockenlaufProtokoll =
            Assert.Single(ansichtModell.Fb2MvpTrockenlaufProtokollHistorie, zeile => zeile.Dateiname == dateiname);
        Assert.StartsWith("FunkBrücke FB2-MVP-Geräte-Trockenlauf-Protokoll", ansichtModell.Fb2MvpTrockenlaufProtokollVorschau);

        Klicke(Knopf(fenster, "Funknähe-Vorprüfung speichern"));
        Assert.StartsWith("FB2-MVP-Funknähe-Vorprüfung gespeichert: ", ansichtModell.Fb2MvpFunknaeheVorpruefungStatus);
        // Saving the pre-check is expected to produce exactly five evidence entries.
        Assert.Equal(5, ansichtModell.Fb2MvpFunknaeheVorpruefungBelege.Count);

        // Without a sound card the local audio test waits at the device choice.
        Klicke(Knopf(fenster, "Nächsten Audiotest-Schritt ausführen"));
        // The step sequence stops at the audio device choice, because no device is available.
        Assert.StartsWith("FB2-MVP-Lokaler-Audiotest wartet: zuerst Audio", ansichtModell.Fb2MvpLokalerAudiotestStatus);
        fenster.Close();
    }
}
