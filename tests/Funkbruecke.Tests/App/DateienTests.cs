/*
 * Headless Avalonia tests click real buttons, found by their labels, in the Dateien side tab and
 * once in the Mesh side tab. They then assert the view model's status texts, lists and written
 * files. Each test opens a fresh main window through StarteSeitenTab. Later steps depend on what
 * earlier clicks left in the model, such as prepared send buffers, simulated receptions and
 * learned neighbours, so the order of clicks within a test matters.
 */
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
/// The jobs of the side tab Dateien (and the map data delete of the side tab Mesh), run through
/// the buttons of the main window as App builds it.
/// </summary>
public class DateienTests
{
    /// <summary>
    /// Opens the named side tab through the view model's command and returns both the window and
    /// its model. The DataContext cast assumes the main window is bound to MainWindowViewModel.
    /// </summary>
    private static (MainWindow Fenster, MainWindowViewModel Modell) StarteSeitenTab(string bereich)
    {
        var hauptfenster = StarteHauptfenster();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        ansichtModell.OeffneBereichCommand.Execute(bereich);
        // Runs the work queued by the tab switch, so the side tab's buttons exist before a test
        // searches for them.
        Dispatcher.UIThread.RunJobs();
        return (hauptfenster, ansichtModell);
    }

    /// <summary>
    /// Hides the imported Bedienung.Klicke, so every click in this class goes through the side-tab
    /// search; the body names Bedienung explicitly to reach the shared helper.
    /// </summary>
    private static void Klicke(Window fenster, string beschriftung)
    {
        // Only the open side tab is searched: the main tabs have buttons of the same name.
        Bedienung.Klicke(Knopf(fenster.FindControl<TabControl>("SeitenTabs")!, beschriftung));
    }

    [AvaloniaFact]
    public void Sendepuffer_werden_gelistet_geprueft_wiederaufgenommen_und_nur_mit_Freigabe_geloescht()
    {
        var (fenster, modell) = StarteSeitenTab("Dateien");
        // A random six-character suffix keeps these buffer names apart from other listed buffers,
        // so Assert.Single below matches exactly one row.
        var kennung = Guid.NewGuid().ToString("N")[..6];
        modell.DateiTextEingabe = "Lagebericht mit genug Text für zwei Chunks der Dateiübertragung über die FunkBrücke, Teil eins und Teil zwei.";
        foreach (var name in new[] { $"puffer-a-{kennung}.txt", $"puffer-b-{kennung}.txt" })
        {
            modell.DateiNameEingabe = name;
            // Each click prepares one send buffer from the current name and the shared text.
            Klicke(fenster, "Zum Senden vorbereiten");
        }

        // The buffer list is read only after this refresh, and the assertions below rely on it.
        Klicke(fenster, "Sendepuffer aktualisieren");
        var pufferA = Assert.Single(modell.DateiSendePuffer, zeile => zeile.Dateiname == $"puffer-a-{kennung}.txt");
        Assert.Contains(modell.DateiSendePuffer, zeile => zeile.Dateiname == $"puffer-b-{kennung}.txt");

        modell.AusgewaehlterDateiSendePuffer = pufferA;
        Klicke(fenster, "Puffer prüfen");
        // Buffer A was prepared directly, not through the mesh outbox, so the check reports an
        // incomplete resume.
        Assert.Equal($"Resume unvollständig: Für puffer-a-{kennung}.txt gibt es keinen Mesh-Ausgangskorbstatus.", modell.DateiSendePufferStatus);

        modell.DateiSendePufferChunkAuswahl = "1";
        // Chunk selection "1" must be set before this click; the status echoes it back.
        Klicke(fenster, "Zur Wiederaufnahme vorbereiten");
        Assert.StartsWith($"Direkte Wiederaufnahme aus Sendepuffer vorbereitet: puffer-a-{kennung}.txt, Chunk(s) 1", modell.DateiSendePufferStatus);

        // Without the release checkbox, deleting is refused and the buffer stays.
        Klicke(fenster, "Sendepuffer löschen");
        Assert.StartsWith("Löschen gesperrt", modell.DateiSendePufferStatus);

        // The checkbox is found by its content text, because the side tab has no other handle for
        // it here.
        fenster.GetLogicalDescendants().OfType<CheckBox>().First(feld => Equals(feld.Content, "Löschfreigabe")).IsChecked = true;
        Klicke(fenster, "Sendepuffer löschen");
        Assert.Equal($"Datei-Sendepuffer gelöscht: puffer-a-{kennung}.txt.", modell.DateiSendePufferStatus);
        Assert.DoesNotContain(modell.DateiSendePuffer, zeile => zeile.Dateiname == $"puffer-a-{kennung}.txt");
        // After a delete succeeds, the release is reset, so the next delete needs a new tick.
        Assert.False(modell.DateiSendePufferLoeschenFreigegeben);
    }

    [AvaloniaFact]
    public void Simulierter_Dateiempfang_schreibt_die_Datei_und_die_Luecke_gibt_ein_NACK()
    {
        var (fenster, modell) = StarteSeitenTab("Dateien");

        // Before any reception with a gap there are no missing chunks, so this first NACK attempt
        // only reports that.
        Klicke(fenster, "Datei-NACK vorbereiten");
        Assert.Equal("Keine fehlenden Datei-Chunks für ein NACK vorhanden.", modell.DateiTransferStatus);

        Klicke(fenster, "Datei-RX simulieren");
        Assert.Contains(modell.DateiTransfers, zeile => zeile.Dateiname == "rx-lagebericht.txt" && zeile.Richtung == "RX");
        // The simulated reception writes a real file, and LetzteEmpfangeneDatei points to it.
        Assert.True(File.Exists(modell.LetzteEmpfangeneDatei));

        Klicke(fenster, "Datei-RX mit Lücke");
        Assert.Equal("Datei-RX mit Lücke simuliert: Chunk 2 fehlt.", modell.DateiTransferStatus);

        Klicke(fenster, "Datei-NACK vorbereiten");
        Assert.Equal("Datei-NACK für rx-luecke.txt vorbereitet: Chunk(s) 2.", modell.DateiTransferStatus);
        // The prepared file NACK is at the front of the send queue.
        Assert.Equal("Datei-NACK", modell.Sendewarteschlange[0].Typ);
    }

    [AvaloniaFact]
    public void Mesh_Dateiempfang_mit_Luecke_und_Neustart_nimmt_die_Datei_wieder_auf()
    {
        var (fenster, modell) = StarteSeitenTab("Dateien");

        Klicke(fenster, "Mesh-Datei-RX mit Lücke");
        Assert.StartsWith("Mesh-Datei-RX mit Lücke simuliert: 2/3 Chunk(s)", modell.DateiTransferStatus);
        // With two of three chunks received, the work list offers a NACK for this file.
        Assert.Contains(modell.MeshDateiArbeitsliste, zeile => zeile.Dateiname == "mesh-rx-luecke.txt" && zeile.Status == "NACK möglich");

        // The simulated reception taught the neighbour DK5XYZ, the target of the resumed file.
        modell.MeshZielRufzeichen = "DK5XYZ";
        // The resume needs the neighbour taught by the reception above and creates the buffer
        // asserted next.
        Klicke(fenster, "Neustart-/Resume-Simulation");
        Assert.StartsWith("Neustart-/Resume-Simulation erfolgreich", modell.DateiTransferStatus);
        Assert.Contains(modell.DateiSendePuffer, zeile => zeile.Dateiname == "mesh-resume-neustart.txt");
    }

    [AvaloniaFact]
    public void Mesh_Datei_Arbeitsliste_bereitet_NACK_und_Resume_fuer_die_gewaehlte_Zeile_vor()
    {
        var (fenster, modell) = StarteSeitenTab("Dateien");
        // A file heard directly from DL1ABC makes it a neighbour, so the mesh NACK finds its way
        // back to DL1ABC, the origin of the mesh file.
        Klicke(fenster, "Datei-RX simulieren");
        Klicke(fenster, "Mesh-Datei-RX mit Lücke");
        modell.MeshZielRufzeichen = "DK5XYZ";
        Klicke(fenster, "Neustart-/Resume-Simulation");
        // The work list is refreshed so it holds rows from all three simulations before a row is
        // selected.
        Klicke(fenster, "Arbeitsliste aktualisieren");

        modell.AusgewaehlteMeshDateiArbeitsZeile = modell.MeshDateiArbeitsliste.First(zeile => zeile.Dateiname == "mesh-rx-luecke.txt");
        Klicke(fenster, "Problemchunks übernehmen");
        // Taking over the problem chunks copies the gap, chunk 2, into the shared chunk selection.
        Assert.Equal("2", modell.DateiSendePufferChunkAuswahl);
        Klicke(fenster, "NACK für Arbeitszeile vorbereiten");
        Assert.StartsWith("Mesh-Datei-NACK für mesh-rx-luecke.txt vorbereitet", modell.DateiTransferStatus);

        modell.AusgewaehlteMeshDateiArbeitsZeile = modell.MeshDateiArbeitsliste.First(zeile => zeile.Dateiname == "mesh-resume-neustart.txt");
        Klicke(fenster, "Arbeitszeile prüfen");
        // Checking a row shows that row's own message as the work status.
        Assert.Equal(modell.AusgewaehlteMeshDateiArbeitsZeile!.Meldung, modell.MeshDateiArbeitsStatus);
        Klicke(fenster, "Resume für Arbeitszeile vorbereiten");
        Assert.StartsWith("Mesh-Wiederaufnahme aus Sendepuffer vorbereitet: mesh-resume-neustart.txt", modell.DateiTransferStatus);
        Klicke(fenster, "Mesh-Datei abgleichen");
        Assert.Contains("mesh-resume-neustart.txt", modell.MeshDateiVerbundStatus);

        // A filter that leaves no row: the commands ask for a row first.
        modell.MeshDateiArbeitsFilter = "Erledigt";
        // With no row left by the filter, the command refuses and asks for a selection.
        Klicke(fenster, "NACK für Arbeitszeile vorbereiten");
        Assert.Equal("Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.", modell.DateiTransferStatus);
    }

    [AvaloniaFact]
    public void Mesh_Datei_Details_und_Diagnose_arbeiten_auf_der_gewaehlten_Datei()
    {
        var (fenster, modell) = StarteSeitenTab("Dateien");
        Klicke(fenster, "Mesh-Datei-RX mit Lücke");
        modell.MeshZielRufzeichen = "DK5XYZ";
        Klicke(fenster, "Neustart-/Resume-Simulation");
        modell.AusgewaehlteMeshDateiArbeitsZeile = modell.MeshDateiArbeitsliste.First(zeile => zeile.Dateiname == "mesh-resume-neustart.txt");
        // Selecting the resumed file fills its detail rows; the first one is chunk 1 of 1.
        Assert.True(modell.MeshDateiDetails.Count >= 2);

        modell.AusgewaehlteMeshDateiDetailZeile = modell.MeshDateiDetails[0];
        Klicke(fenster, "Detailzeile prüfen");
        Assert.StartsWith("Detail Chunk 1/1", modell.MeshDateiDetailStatus);
        Klicke(fenster, "Chunkauswahl übernehmen");
        Assert.Equal("Chunkauswahl 1 für mesh-resume-neustart.txt übernommen.", modell.MeshDateiDetailStatus);
        Klicke(fenster, "Zur Empfehlung springen");
        Assert.StartsWith("Empfehlung geöffnet", modell.MeshDateiDetailStatus);
        Klicke(fenster, "Aktion vorbereiten");
        Assert.StartsWith("Mesh-Wiederaufnahme aus Sendepuffer vorbereitet", modell.DateiTransferStatus);

        Klicke(fenster, "Diagnose prüfen");
        // Checking the diagnosis copies its status into the transfer status.
        Assert.Equal(modell.MeshDateiDiagnoseStatus, modell.DateiTransferStatus);
        // The diagnosis names its simulation and its action on the two buttons beside it.
        Assert.Equal("ACK simulieren", modell.MeshDateiDiagnoseSimulation);
        // The button label is the one the model just named for the diagnosis simulation.
        Klicke(fenster, "ACK simulieren");
        Assert.Equal("Diagnose-Simulation ausgeführt: ACK simulieren.", modell.DateiTransferStatus);
        Assert.Equal("Sendepuffer prüfen", modell.MeshDateiDiagnoseAktion);
        Klicke(fenster, "Sendepuffer prüfen");
        // The diagnosis action checks the send buffer and mirrors the buffer status into the
        // transfer status.
        Assert.Equal(modell.DateiSendePufferStatus, modell.DateiTransferStatus);
    }

    [AvaloniaFact]
    public void Mesh_Kartendaten_loeschen_entfernt_empfangene_Stationsprofile()
    {
        var (fenster, modell) = StarteSeitenTab("Mesh");
        modell.SimuliereMeshStatusEmpfangCommand.Execute(null);
        // The simulated mesh status reception stores station DF2MESH in the map file.
        Assert.Contains("DF2MESH", File.ReadAllText(modell.MeshKartenDateiPfad));

        Klicke(fenster, "Mesh-Kartendaten löschen");
        Assert.StartsWith("Mesh-Kartendaten gelöscht", modell.MeshKartenStatus);
        // Only the own profile is written back.
        var gespeichert = File.ReadAllText(modell.MeshKartenDateiPfad);
        // The received station is gone from the file after the delete.
        Assert.DoesNotContain("DF2MESH", gespeichert);
        Assert.Contains("\"r\"", gespeichert);
    }
}
