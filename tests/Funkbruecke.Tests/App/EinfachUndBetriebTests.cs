/*
 * Drives the main window that App builds, clicking its buttons through the Bedienung helpers and
 * then reading the MainWindowViewModel held in the window's DataContext to check statuses, queues
 * and owned windows. Each test starts its own main window and opens the area it needs through
 * OeffneBereichCommand before clicking that area's buttons. The VFO test also starts a Python
 * script as a separate process and waits for the link path the script provides. It connects CAT to
 * that path and kills the process in finally, so a failed assertion does not leave it running.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Funkbruecke.App.ViewModels;
using Funkbruecke.App.Views;
using Xunit;

using static Funkbruecke.Tests.App.Bedienung;

namespace Funkbruecke.Tests.App;

/// <summary>
/// The jobs of the Einfach and Betrieb tabs and of the settings and about windows, run through the
/// main window that App builds, by clicking its buttons like a user.
/// </summary>
public class EinfachUndBetriebTests
{
    [AvaloniaFact]
    public void Einfach_Fb2_Qso_koppelt_Auftrag_und_prueft_Pfad()
    {
        // Every test starts a fresh window, so no status or queue carries over from another test;
        // the cast fails at once if DataContext holds another type.
        var hauptfenster = StarteHauptfenster();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        // OeffneBereichCommand takes the area name as its string parameter; the rest of this test
        // clicks the buttons of the Einfach area.
        ansichtModell.OeffneBereichCommand.Execute("Einfach");

        // Without a received packet there is no case to open.
        Klicke(Knopf(hauptfenster, "QSO-Fall öffnen"));
        Assert.Equal("QSO-Fall: kein Empfang vorhanden.", ansichtModell.EinfachQsoFallStatus);

        Klicke(Knopf(hauptfenster, "Station B"));
        Assert.Equal("Rolle: Station B hört zuerst.", ansichtModell.EinfachStationsrolleStatus);

        // Both values are set straight on the view model. RunJobs then runs the UI-thread jobs
        // queued so far, so the primary-action text is read only after it reflects the new target
        // and text.
        ansichtModell.MeshZielRufzeichen = "DL1ABC";
        ansichtModell.SendeText = "Hallo Anna, Testnachricht vom Feldtag.";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("In Warteschlange", ansichtModell.EinfachFb2QsoPrimaeraktion);
        // The button is found by its command, not by a caption, because its caption is the
        // changing primary-action text. While that text is "In Warteschlange", the click queues a
        // job for the target.
        Klicke(Knopf(hauptfenster, ansichtModell.FuehreEinfachFb2QsoPrimaeraktionAusCommand));
        Assert.Contains(ansichtModell.Sendewarteschlange, auftrag => auftrag.Ziel == "DL1ABC");

        Klicke(Knopf(hauptfenster, "FB2-MVP-Testauftrag koppeln"));
        // The status carries the sequence number of the queued job, so the pattern accepts any
        // digits there. A status such as "Sequenz 12 an … gekoppelt." matches.
        Assert.Matches("^FB2-MVP-Kopplung: Sequenz \\d+ an DL1ABC gekoppelt\\.$", ansichtModell.EinfachFb2MvpKopplungStatus);

        Klicke(Knopf(hauptfenster, "FB2-QSO-Pfad prüfen"));
        // The pattern fixes the total at 6 but accepts any single-digit count of met checkpoints.
        // Only the coupling made just before is required, through the detail text.
        Assert.Matches("^FB2-QSO-Pfad: \\d/6 Prüfpunkte erfüllt\\.$", ansichtModell.EinfachFb2QsoPfadStatus);
        Assert.Contains("gekoppelt ja", ansichtModell.EinfachFb2QsoPfadDetail);
    }

    [AvaloniaFact]
    public void Betriebsstart_wird_vorbereitet_und_Abnahmeprotokoll_gespeichert()
    {
        var hauptfenster = StarteHauptfenster();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        ansichtModell.OeffneBereichCommand.Execute("Betrieb");

        // Preparing the start must report success, list at least one step and leave both the
        // channel check and the listening window switched on.
        Klicke(Knopf(hauptfenster, "Betriebsstart vorbereiten"));
        Assert.StartsWith("Betriebsstart vorbereitet.", ansichtModell.BetriebsStartMeldung);
        Assert.NotEmpty(ansichtModell.BetriebsStartSchritte);
        // The prepared start keeps RX, channel check and listening window on.
        Assert.True(ansichtModell.KanalFreiPruefungAktiv && ansichtModell.Fb1HorchfensterAktiv);

        Klicke(Knopf(hauptfenster, "Abnahmeprotokoll speichern"));
        Assert.StartsWith("Abnahmeprotokoll gespeichert:", ansichtModell.StationsAbnahmeMeldung);
        // The last protocol text is split on " · ", and each part keeps what follows its first ":
        // ". For example, "A: x · B: y" yields x and y. A part without ": " would have IndexOf
        // return -1, and its slice would start at index 1.
        var pfade = ansichtModell.LetztesAbnahmeProtokoll.Split(" · ").Select(teil => teil[(teil.IndexOf(": ") + 2)..]).ToArray();
        Assert.Equal(2, pfade.Length);
        // Each of the exactly two parsed paths must name an existing file, so the save wrote both
        // files.
        Assert.All(pfade, pfad => Assert.True(File.Exists(pfad)));
    }

    [AvaloniaFact]
    public void Vfo_A_wird_gesetzt_Vfo_B_gelesen_und_kopiert_und_CAT_Status_bleibt_nach_dem_Start_verbunden()
    {
        // The script is located from the project root, which SucheProjektwurzel finds by walking
        // up from the test's binary folder.
        var stub = Path.Combine(SucheProjektwurzel(), "stubs", "ft991a_cat.py");
        var port = Path.Combine(TestAnwendung.DatenOrdner, "ft991a-vfo");
        // The Process object is disposed by using at the end of the method, while Kill in finally
        // ends the child process itself. The "!" accepts that Process.Start may return null.
        using var funkgeraet = Process.Start(new ProcessStartInfo("python3", [stub, "--link", port, "--leise"]) { RedirectStandardOutput = true })!;
        try
        {
            // Connecting needs the link path, so the window is started only after the script has
            // created it.
            WarteBis(() => File.Exists(port));
            var hauptfenster = StarteHauptfenster();
            var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
            ansichtModell.OeffneBereichCommand.Execute("Betrieb");

            // Not connected yet: the command only says so.
            Klicke(Knopf(hauptfenster, "VFO-B lesen"));
            // Before any connection, reading VFO-B only sets this status and sends nothing.
            Assert.Equal("CAT ist noch nicht verbunden.", ansichtModell.CatStatus);

            ansichtModell.AusgewaehlterCatPort = port;
            Klicke(Knopf(hauptfenster, "Verbinden"));
            // CatBeschaeftigt must also be false, so the connect work has finished before the next
            // command is clicked.
            WarteBis(() => ansichtModell.CatVerbunden && !ansichtModell.CatBeschaeftigt);

            Klicke(Knopf(hauptfenster, "VFO-B lesen"));
            // The test treats CatMonitor[0] as the newest entry, so it waits until that entry is
            // this read's "FB;".
            WarteBis(() => ansichtModell.CatMonitor[0].Befehl == "FB;");
            Assert.StartsWith("7.074.000 Hz", ansichtModell.CatMonitor[0].Ergebnis);

            Klicke(Knopf(hauptfenster, "VFO-A nach VFO-B kopieren"));
            WarteBis(() => ansichtModell.CatMonitor[0].Befehl == "AB;");
            Klicke(Knopf(hauptfenster, "VFO-B lesen"));
            WarteBis(() => ansichtModell.CatMonitor[0].Befehl == "FB;");
            // VFO-B first read 7,074,000 Hz; after "AB;" it reads 14,074,000 Hz, the value VFO-A
            // held. Frequencies are shown with dots as thousands separators.
            Assert.StartsWith("14.074.000 Hz", ansichtModell.CatMonitor[0].Ergebnis);

            Klicke(Knopf(hauptfenster, "Split vorbereiten"));
            // Preparing split also ends with "AB;". Waiting for the busy flag to clear keeps the
            // following frequency command from overlapping it.
            WarteBis(() => ansichtModell.CatMonitor[0].Befehl == "AB;" && !ansichtModell.CatBeschaeftigt);

            // The radio takes the new VFO-A frequency, and the status read back shows it.
            ansichtModell.FrequenzEingabe = "7040000";
            Klicke(Knopf(hauptfenster, "Frequenz setzen"));
            // The input is plain Hz digits. 7040000 is expected back as "7.040.000 Hz", with a
            // longer wait limit of 10.
            WarteBis(() => ansichtModell.FrequenzAnzeige.StartsWith("7.040.000 Hz"), 10);

            // Connected in the first seconds: once the delayed device scans are done, the status
            // tells the connection again, not a loading step.
            WarteBis(() => ansichtModell.Diagnose.Any(zeile => zeile.Meldung.StartsWith("CAT- und Audiogeräte wurden nach dem Grundstart")));
            // Once the diagnostic line for the delayed device scans is present, the status must
            // again name the port and the selected baud rate.
            Assert.Equal($"CAT verbunden: {port} mit {ansichtModell.AusgewaehlteBaudrate} Baud", ansichtModell.CatStatus);
        }
        finally
        {
            funkgeraet.Kill();
        }
    }

    [AvaloniaFact]
    public void Ueberfenster_oeffnet_Downloadseite_und_Dialoge_schliessen()
    {
        var hauptfenster = StarteHauptfenster();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;

        Klicke(Knopf(hauptfenster, "Über"));
        // Single requires exactly one owned about window, so a second window opened by the click
        // would fail here too.
        var ueberFenster = hauptfenster.OwnedWindows.OfType<UeberFenster>().Single();
        Klicke(Knopf(ueberFenster, "Downloadseite"));
        // Opened, or the program's own message that no handler could open it.
        Assert.Contains(ansichtModell.Diagnose, zeile => zeile.Bereich == "Hilfe" && zeile.Meldung.Contains(ansichtModell.UeberDownloadAdresse));
        Klicke(Knopf(ueberFenster, "Schließen"));
        Assert.Empty(hauptfenster.OwnedWindows.OfType<UeberFenster>());

        Klicke(Knopf(hauptfenster, "Einstellungen"));
        var einstellungen = hauptfenster.OwnedWindows.OfType<EinstellungenFenster>().Single();
        Klicke(Knopf(einstellungen, "Schließen"));
        Assert.Empty(hauptfenster.OwnedWindows.OfType<EinstellungenFenster>());
    }

    [AvaloniaFact]
    public void Profilvorlage_wird_aus_der_Auswahl_uebernommen()
    {
        var hauptfenster = StarteHauptfenster();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        Klicke(Knopf(hauptfenster, "Einstellungen"));
        var einstellungen = hauptfenster.OwnedWindows.OfType<EinstellungenFenster>().Single();

        // The template is chosen by setting the combo box found by its name, then applied with the
        // button.
        einstellungen.FindControl<ComboBox>("ProfilVorlageAuswahl")!.SelectedItem = "Labor";
        Klicke(Knopf(einstellungen, "Profilvorlage übernehmen"));
        // The Labor template sets the profile name, a 5 W power limit, and switches off both ARQ
        // automation and the audio profile check.
        Assert.Equal("Labor trocken DN0XYZ", ansichtModell.ProfilName);
        Assert.Equal(5, ansichtModell.MaximaleProfilLeistungWatt);
        Assert.False(ansichtModell.ArqAutomatischAktiv);
        Assert.False(ansichtModell.AudioProfilPruefungAktiv);
        Assert.StartsWith("Vorlage Labor übernommen.", ansichtModell.ProfilStatus);

        // The template's ARQ automation shows as a check box that the user can switch on again.
        var arqKasten = ArqKasten(einstellungen);
        Assert.False(arqKasten.IsChecked);
        // Ticking the box must write through to the view model and update the ARQ status, so the
        // binding works in both directions.
        arqKasten.IsChecked = true;
        Assert.True(ansichtModell.ArqAutomatischAktiv);
        Assert.StartsWith("ARQ-Automatik aktiv", ansichtModell.ArqStatus);
        einstellungen.Close();
    }

    private static CheckBox ArqKasten(Window fenster)
    {
        // The check box sits in the grid row of its label.
        var beschriftung = fenster.GetLogicalDescendants().OfType<TextBlock>().Single(text => text.Text == "ARQ-Automatik");
        // The check box is matched by grid row and shared parent with its label. Single throws if
        // no box, or more than one, sits in that place.
        return fenster.GetLogicalDescendants().OfType<CheckBox>().Single(kasten => Grid.GetRow(kasten) == Grid.GetRow(beschriftung) && kasten.Parent == beschriftung.Parent);
    }

    [AvaloniaFact]
    public void Einstellungsdialog_vor_dem_Fenster_angefordert_oeffnet_nach_dem_Start()
    {
        // What App does for FUNKBRUECKE_SCREENSHOT_EINSTELLUNGEN_TAB: the request and the tab are set
        // before the main window exists.
        var ansichtModell = new MainWindowViewModel { EinstellungenDialogSichtbar = true, EinstellungenTabIndex = 1 };
        var hauptfenster = new MainWindow { DataContext = ansichtModell };
        hauptfenster.Show();
        // RunJobs runs the work queued by Show, which is where the requested dialog opens.
        Dispatcher.UIThread.RunJobs();

        var einstellungen = hauptfenster.OwnedWindows.OfType<EinstellungenFenster>().Single();
        Assert.Equal(1, einstellungen.FindControl<TabControl>("EinstellungenTabs")!.SelectedIndex);
        // The request flag is cleared once the dialog is open, so it does not open the dialog a
        // second time.
        Assert.False(ansichtModell.EinstellungenDialogSichtbar);
        hauptfenster.Close();
    }

    private static string SucheProjektwurzel()
    {
        var ordner = new DirectoryInfo(AppContext.BaseDirectory);
        // The loop walks up from AppContext.BaseDirectory until a folder contains
        // stubs/ft991a_cat.py, and returns that folder.
        while (!File.Exists(Path.Combine(ordner.FullName, "stubs", "ft991a_cat.py")))
        {
            ordner = ordner.Parent!;
        }

        return ordner.FullName;
    }
}
