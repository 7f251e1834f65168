/*
 * Runs the jobs of the Diagnose and Test tabs through button clicks on the main window started by
 * StarteHauptfensterBereit. It then checks the statuses, the send queue, the logbook, the chat
 * history and the diagnostic lines on the MainWindowViewModel. Several tests build frames with
 * FunkbrueckePaketCodec or Fb2RahmenCodec and put the frame text into EmpfangsRahmenEingabe, so
 * decoding takes the same path as a typed frame. Commands that run in the background are waited on
 * through their IsRunning flag or a status text. Reiter narrows button lookups to one tab where
 * captions repeat across tabs.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Funkbruecke.App.ViewModels;
using Funkbruecke.Core.Kern;
using Xunit;

using static Funkbruecke.Tests.App.Bedienung;

namespace Funkbruecke.Tests.App;

/// <summary>
/// The jobs of the Diagnose main tab and the Test side tab, run through their buttons in the
/// main window as App builds it.
/// </summary>
public class TestUndDiagnoseTests
{
    /// <summary>The tab of the main window whose controls a job uses ("Einfach" also has a "Nächster Schritt").</summary>
    private static TabItem Reiter(Window fenster, string kopf) =>
        fenster.GetLogicalDescendants().OfType<TabItem>().First(reiter => Equals(reiter.Header, kopf));

    /// <summary>
    /// First throws when no tab has the header. Equals is used because Header is typed as object.
    /// </summary>
    [AvaloniaFact]
    public void Simulierter_Formularempfang_landet_in_Formularen_Verlauf_und_Logbuch_ein_beschaedigter_Rahmen_nicht()
    {
        var hauptfenster = StarteHauptfensterBereit();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        // Counting before the click keeps the check independent of forms already present.
        var formulareVorher = ansichtModell.EmpfangeneFormulare.Count;

        Klicke(Knopf(hauptfenster, "Formular-Empfang simulieren"));

        Assert.StartsWith("FB1 RX gültig: Formular", ansichtModell.EmpfangsStatus);
        Assert.Equal(formulareVorher + 1, ansichtModell.EmpfangeneFormulare.Count);
        // The new form is expected at index 0 of the forms and of the logbook, but at the end
        // ([^1]) of the chat history.
        Assert.Equal("Lagemeldung", ansichtModell.EmpfangeneFormulare[0].Name);
        Assert.Equal("OK", ansichtModell.EmpfangeneFormulare[0].Status);
        Assert.Contains("Formular", ansichtModell.Logbuch[0].Bemerkung);
        Assert.StartsWith("FORMULAR Lagemeldung", ansichtModell.HauptChatVerlauf[^1].Text);

        var logbuchVorher = ansichtModell.Logbuch.Count;
        Klicke(Knopf(hauptfenster, "Beschädigten FB1-Rahmen simulieren"));

        Assert.StartsWith("Rahmen verworfen:", ansichtModell.EmpfangsStatus);
        // The damaged frame is rejected in the receive status and adds no logbook entry.
        Assert.Equal(logbuchVorher, ansichtModell.Logbuch.Count);
    }

    [AvaloniaFact]
    public void Rahmen_dekodieren_meldet_ein_leeres_Feld_reiht_ein_Nack_ein_und_nimmt_nur_ein_Ack_an_diese_Station_als_Bestaetigung()
    {
        var hauptfenster = StarteHauptfensterBereit();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;

        ansichtModell.EmpfangsRahmenEingabe = "";
        Klicke(Knopf(hauptfenster, "Rahmen dekodieren"));
        // An empty input is reported without any decoding.
        Assert.Equal("Kein Empfangsrahmen eingetragen.", ansichtModell.EmpfangsStatus);

        // A chat packet with sequence 4711 from DK5XYZ, addressed to this station's call sign and
        // stamped with the current Unix seconds.
        var paket = new FunkbrueckePaket(1, PaketTyp.Chat, PaketPrioritaet.Routine, 4711, "DK5XYZ",
            "JALDAVAN/P", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), false, "Ohne ACK, bitte ablehnen.");
        // The encoder's RahmenText is exactly what a user would type as the receive frame.
        ansichtModell.EmpfangsRahmenEingabe = FunkbrueckePaketCodec.Kodiere(paket).RahmenText;
        Klicke(Knopf(hauptfenster, "Rahmen dekodieren"));
        Assert.StartsWith("FB1 RX gültig: Chat Sequenz 4711 von DK5XYZ", ansichtModell.EmpfangsStatus);

        Klicke(Knopf(hauptfenster, "NACK für letzten Empfang"));

        Assert.Equal("NACK an DK5XYZ vorbereitet.", ansichtModell.EmpfangsStatus);
        Assert.Equal("NACK", ansichtModell.Sendewarteschlange[0].Typ);
        // The NACK is the first entry of the send queue, and its frame text begins with "FB1|".
        Assert.StartsWith("FB1|", ansichtModell.LetztesAckRahmen);

        // An ACK heard between two other stations confirms none of this station's jobs of the
        // same sequence; an ACK to this station does.
        foreach (var (absender, empfaenger) in new[] { ("DL2XYZ", "DB0ABC"), ("DK5XYZ", "JALDAVAN/P") })
        {
            var ack = new FunkbrueckePaket(1, PaketTyp.Ack, PaketPrioritaet.Routine, 4711, absender,
                empfaenger, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), false, "ACK 4711");
            ansichtModell.EmpfangsRahmenEingabe = FunkbrueckePaketCodec.Kodiere(ack).RahmenText;
            Klicke(Knopf(hauptfenster, "Rahmen dekodieren"));
            // Equal compares two booleans: for the foreign ACK the queue head must not read
            // "bestätigt per ACK", and for the ACK to this station it must.
            Assert.Equal(empfaenger == "JALDAVAN/P", ansichtModell.Sendewarteschlange[0].Status == "bestätigt per ACK");
        }
    }

    [AvaloniaFact]
    public void Ein_eigenes_Fb2_Echo_wird_nur_beobachtet()
    {
        var hauptfenster = StarteHauptfensterBereit();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;

        // The frame is sent from this station's own call sign, so decoding it is an echo of its
        // own transmission.
        ansichtModell.EmpfangsRahmenEingabe = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, Fb2UebertragungsModus.ZweiFskRobust,
            300, "JALDAVAN/P", "DK5XYZ", "Echo"u8.ToArray()).RahmenText;
        Klicke(Knopf(hauptfenster, "Rahmen dekodieren"));

        // First takes the earliest line of the FB2-RX-Pfad area; its status says the frame was
        // only observed, with no follow-up action.
        Assert.Equal("FB2-RX-Pfad beobachtet ohne produktive Folgeaktion.", ansichtModell.Diagnose.First(zeile => zeile.Bereich == "FB2-RX-Pfad").Status);
    }

    [AvaloniaFact]
    public void Ein_bei_belegtem_Kanal_zurueckgestellter_Auftrag_bleibt_faellig()
    {
        var hauptfenster = StarteHauptfensterBereit();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        // The audio devices are refreshed and audio input is enabled before the channel is
        // monitored.
        ansichtModell.AktualisiereAudioGeraeteCommand.Execute(null);
        ansichtModell.AudioEingangAktiv = true;

        // Foreign traffic starts the guard's wait; the NACK to it is an FB1 job ready to send.
        Klicke(Knopf(hauptfenster, "Fremden FB1-Verkehr simulieren"));
        Klicke(Knopf(hauptfenster, "NACK für letzten Empfang"));
        Klicke(Knopf(hauptfenster, ansichtModell.StarteSendemotorCommand));
        // The send engine runs as a background command, so the test waits until it has finished
        // before reading the diagnostics.
        WarteBis(() => !ansichtModell.StarteSendemotorCommand.IsRunning);
        Assert.Contains(ansichtModell.Diagnose, zeile => zeile.Bereich == "FB2-Vor-TX-Horchfenster" && zeile.Status == "Wartet");

        // The listen window set the job back; the send plan still names it as the next job.
        WarteBis(() => ansichtModell.SendeplanStatus.StartsWith("Nächster Auftrag: NACK"), 5);
    }

    [AvaloniaFact]
    public async Task Kanalwaechter_setzt_den_wartenden_Auftrag_nach_der_Wartezeit_nur_mit_Haken_fort()
    {
        var hauptfenster = StarteHauptfensterBereit();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        // Mesh automation is switched off, so the only send engine runs counted are those the
        // channel guard starts.
        ansichtModell.MeshAutomatikAktiv = false;
        // What FUNKBRUECKE_SCREENSHOT_AKTION=Senden queues: a job waiting for a free channel.
        ansichtModell.BereiteBedienungsScreenshotVor("Senden");
        ansichtModell.KanalwaechterWartezeitSekunden = 5;
        // Each send engine run is counted by its diagnostic lines in the "Sendemotor" area, and
        // the count is compared before and after.
        int Sendemotorlaeufe() => ansichtModell.Diagnose.Count(zeile => zeile.Bereich == "Sendemotor");

        // The guard's wait runs on the program's one-second timer.
        ansichtModell.KanalwaechterAutoFortsetzen = false;
        var laeufe = Sendemotorlaeufe();
        Klicke(Knopf(hauptfenster, "Fremden FB1-Verkehr simulieren"));
        await WarteBisAsync(() => ansichtModell.KanalwaechterStatus.StartsWith("Kanalwächter frei"), 10);
        // The waits are awaited rather than blocking, which gives the timer-driven guard time to
        // run between checks.
        await Task.Delay(1500);
        Assert.Equal(laeufe, Sendemotorlaeufe());

        ansichtModell.KanalwaechterAutoFortsetzen = true;
        Klicke(Knopf(hauptfenster, "Fremden FB1-Verkehr simulieren"));
        // With auto-continue on, the same foreign traffic must lead to a new send engine run
        // within the limit of 10.
        await WarteBisAsync(() => Sendemotorlaeufe() > laeufe, 10);
        Assert.StartsWith("Kanalwächter frei", ansichtModell.KanalwaechterStatus);
    }

    [AvaloniaFact]
    public void Zweifsk_Modemtest_sperrt_ohne_Audioausgang_und_demoduliert_den_Empfangstest()
    {
        var hauptfenster = StarteHauptfensterBereit();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        ansichtModell.ModemBaudrate = 300;

        // With no audio output selected, the send test stops with a message instead of producing
        // audio.
        ansichtModell.AusgewaehlterAudioAusgang = null;
        Klicke(Knopf(hauptfenster, "2-FSK-Test senden"));
        WarteBis(() => !ansichtModell.SendeZweiFskTestCommand.IsRunning);
        Assert.Equal("Kein Audioausgang ausgewählt.", ansichtModell.AudioStatus);

        Klicke(Knopf(hauptfenster, "2-FSK-Empfang simulieren"));

        // The simulated reception must be demodulated into a valid FB1 chat frame and appear first
        // among the messages.
        Assert.StartsWith("FB1-Rahmen demoduliert", ansichtModell.DemodulatorStatus);
        Assert.StartsWith("FB1 RX gültig: Chat", ansichtModell.EmpfangsStatus);
        Assert.StartsWith("2-FSK-Empfangstest", ansichtModell.Nachrichten[0].Text);
    }

    [AvaloniaFact]
    public void Fb2_Labor_fuehrt_den_Loopback_im_gewaehlten_Modus_aus_und_sperrt_Testaudio_ohne_Freigabe()
    {
        var hauptfenster = StarteHauptfensterBereit();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;

        // The start rebuilt the mode list under the bound mode box; each mode is listed once.
        Assert.Equal(3, ansichtModell.Fb2LaborModi.Count);
        ansichtModell.AusgewaehlterFb2LaborModus = ansichtModell.Fb2LaborModi[1];
        Klicke(Knopf(hauptfenster, "Loopback starten"));

        Assert.EndsWith("RX-Pfad hat den FB2-Rahmen übernommen.", ansichtModell.Fb2LaborStatus);
        Assert.Equal("Loopback", ansichtModell.Fb2LaborEreignisse[0].Aktion);
        // The newest lab event must carry the short name of the mode chosen in the previous step.
        Assert.Equal(ansichtModell.Fb2LaborModi[1].Definition.Kurzname, ansichtModell.Fb2LaborEreignisse[0].Modus);
        Assert.Equal(3, ansichtModell.Fb2LaborModi.Count);

        ansichtModell.Fb2TestaudioFreigegeben = false;
        Klicke(Knopf(hauptfenster, "Testaudio ausgeben"));
        WarteBis(() => !ansichtModell.StarteFb2LaborTestaudioCommand.IsRunning);
        // Without the release, test audio is refused; the command is waited out before its status
        // is read.
        Assert.EndsWith("gesperrt: zuerst die Freigabe aktivieren.", ansichtModell.Fb2TestaudioStatus);

        Klicke(Knopf(hauptfenster, "FB2L-Linkbake-Empfang simulieren"));
        // The simulated link beacon reception must report two neighbours and log a valid FB2L
        // reception in the diagnostics.
        Assert.StartsWith("FB2L-Funklast: 2 Nachbar(n)", ansichtModell.Fb2LinkBakeFunklastStatus);
        Assert.Contains(ansichtModell.Diagnose, zeile => zeile.Meldung.StartsWith("FB2L RX gültig: DF2FB2"));
    }

    [AvaloniaFact]
    public void Hardwaretest_erreicht_mit_Audiofreigabe_die_Audioausgabe_und_listet_das_gespeicherte_Protokoll()
    {
        var hauptfenster = StarteHauptfensterBereit();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;

        var test = Reiter(hauptfenster, "Test");
        Klicke(Knopf(test, "Test starten"));
        // The release box is found by the start of its TextBlock content, because its full text is
        // longer.
        var freigabe = test.GetLogicalDescendants().OfType<CheckBox>()
            .First(box => box.Content is TextBlock { Text: var text } && text!.StartsWith("Audioausgabe bewusst freigeben"));
        freigabe.IsChecked = true;
        Assert.True(ansichtModell.HardwareTestAudioAusgabeFreigegeben);

        // Nine steps are clicked one at a time, each awaited through the command's IsRunning flag
        // before the next.
        for (var schritt = 0; schritt < 9; schritt++)
        {
            Klicke(Knopf(test, "Nächster Schritt"));
            WarteBis(() => !ansichtModell.NaechsterHardwareTestSchrittCommand.IsRunning);
        }

        // With the release, step 9 reaches the audio output; without a sound card that ends in
        // the program's own audio message instead of the release lock.
        Assert.All(ansichtModell.HardwareTestSchritte.Take(8), schritt => Assert.Contains(schritt.Status, new[] { "OK", "Warnung" }));
        Assert.StartsWith("Audio-Fehler:", ansichtModell.HardwareTestSchritte[8].Ergebnis);

        Klicke(Knopf(test, "Stand bewerten"));
        Assert.Contains("Stand manuell bewertet.", ansichtModell.HardwareTestStatus);

        // Saving comes before refreshing the history, so the refreshed history already contains
        // this protocol.
        Klicke(Knopf(test, "Protokoll speichern"));
        Klicke(Knopf(test, "Historie aktualisieren"));

        var protokoll = Assert.IsType<HardwareTestProtokollZeile>(ansichtModell.AusgewaehltesHardwareTestProtokoll);
        // The selected protocol must be the newest history entry, at index 0, and point to an
        // existing file.
        Assert.Equal(protokoll, ansichtModell.HardwareTestProtokollHistorie[0]);
        Assert.True(File.Exists(protokoll.Pfad));
        Assert.StartsWith("FunkBrücke Windows-/FT-991A-Praxistest-Protokoll", ansichtModell.HardwareTestProtokollVorschau);
        // The preview must record that audio output was deliberately released.
        Assert.Contains("Audioausgabe freigegeben: ja, bewusst", ansichtModell.HardwareTestProtokollVorschau);
    }
}
