/*
 * Drives the real main window headlessly through the Bedienung helpers. The first test checks that
 * the window is bound to its view model, lists the expected main and side tabs, follows the view
 * model's tab command and has written the start log and database into the test data folder. The
 * second test clicks every window button once, checks the owned windows that result, and closes
 * them again so none stays behind.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Funkbruecke.App.ViewModels;
using Funkbruecke.App.Views;
using Xunit;

using static Funkbruecke.Tests.App.Bedienung;

namespace Funkbruecke.Tests.App;

public class FensterTests
{
    [AvaloniaFact]
    public void Start_verbindet_Hauptfenster_mit_Ansichtmodell_und_zeigt_die_Reiter()
    {
        var hauptfenster = StarteHauptfenster();

        // Assert.IsType both checks and casts, so the test fails at once if App bound any other
        // object as DataContext.
        var ansichtModell = Assert.IsType<MainWindowViewModel>(hauptfenster.DataContext);
        // FindControl looks the tab controls up by their x:Name; the ! only silences nullability,
        // so a missing name fails on first use.
        var hauptTabs = hauptfenster.FindControl<TabControl>("HauptTabs")!;
        var seitenTabs = hauptfenster.FindControl<TabControl>("SeitenTabs")!;
        Assert.Equal(
            ["Einfach", "Betrieb", "Logbuch", "Formulare", "Diagnose", "Einstellungen"],
            hauptTabs.Items.Cast<TabItem>().Select(tab => tab.Header));
        Assert.Equal(
            ["Netz", "Mesh", "TX", "Dateien", "Makros", "Audio", "Test", "Protokoll"],
            seitenTabs.Items.Cast<TabItem>().Select(tab => tab.Header));

        // The tab indices of the view model and the tab controls follow each other.
        ansichtModell.OeffneBereichCommand.Execute("Logbuch");
        // "Logbuch" is the third main tab (index 2) and "Dateien" the fourth side tab (index 3) in
        // the header lists above, so these indices only appear if both tab controls are bound to
        // the view model's indices.
        ansichtModell.OeffneBereichCommand.Execute("Dateien");
        Assert.Equal(2, hauptTabs.SelectedIndex);
        Assert.Equal(3, seitenTabs.SelectedIndex);

        // The start log and the database sit side by side in the data folder.
        var datenOrdner = Path.Combine(TestAnwendung.DatenOrdner, "FunkBruecke");
        Assert.True(File.Exists(Path.Combine(datenOrdner, "startprotokoll.log")));
        Assert.True(File.Exists(Path.Combine(datenOrdner, "funkbruecke.db")));
    }

    [AvaloniaFact]
    public void Knoepfe_des_Hauptfensters_oeffnen_jedes_Fenster_einmal()
    {
        var hauptfenster = StarteHauptfenster();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;

        Klicke(Knopf(hauptfenster, "Mesh-Karte"));
        Klicke(Knopf(hauptfenster, "Geräte"));
        Klicke(Knopf(hauptfenster, "Automatik"));
        Klicke(Knopf(hauptfenster, "RC-Abnahme"));
        Klicke(Knopf(hauptfenster, "Details"));
        Klicke(Knopf(hauptfenster, "Einstellungen"));
        Klicke(Knopf(hauptfenster, "Über"));
        // A second click only brings the open window to the front.
        Klicke(Knopf(hauptfenster, "Geräte"));

        var fenster = hauptfenster.OwnedWindows;
        // The expected list follows the click order, so the test requires OwnedWindows to keep
        // opening order and the second Geräte click to add no eighth window.
        Assert.Equal(
            [typeof(MeshKartenFenster), typeof(GeraeteFenster), typeof(AutomatikFenster), typeof(RcAbnahmeFenster),
             typeof(BetriebsDetailsFenster), typeof(EinstellungenFenster), typeof(UeberFenster)],
            fenster.Select(f => f.GetType()));
        Assert.All(fenster, f => Assert.True(f.IsVisible));
        // The map window gets its own view model, while every other window shares the main
        // window's view model instance.
        Assert.IsType<MeshKartenFensterViewModel>(fenster[0].DataContext);
        Assert.All(fenster.Skip(1), f => Assert.Same(ansichtModell, f.DataContext));
        // The dialog flags are one-shot requests: the window resets them once it has opened.
        Assert.False(ansichtModell.EinstellungenDialogSichtbar);
        Assert.False(ansichtModell.UeberDialogSichtbar);

        // Closing a window can change OwnedWindows, so the loop runs over a copy.
        foreach (var offen in fenster.ToList())
        {
            offen.Close();
        }
    }
}
