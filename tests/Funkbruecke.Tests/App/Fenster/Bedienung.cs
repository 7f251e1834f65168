using System.Windows.Input;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Funkbruecke.App.ViewModels;
using Funkbruecke.App.Views;
using Xunit;

namespace Funkbruecke.Tests.App;

/// <summary>
/// What the window tests do as a user: show the main window that App built, find a button in a
/// window, tab or panel, click it, and let the UI thread run until a result is there.
/// </summary>
public static class Bedienung
{
    /// <summary>The main window that App.OnFrameworkInitializationCompleted built, shown and with its start jobs run.</summary>
    public static MainWindow StarteHauptfenster()
    {
        var hauptfenster = Assert.IsType<MainWindow>(TestAnwendung.Desktop.MainWindow);
        hauptfenster.Show();
        Dispatcher.UIThread.RunJobs();
        return hauptfenster;
    }

    /// <summary>The main window, shown, once the start data has been loaded after the window start.</summary>
    public static MainWindow StarteHauptfensterBereit()
    {
        var hauptfenster = StarteHauptfenster();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        WarteBis(() => ansichtModell.EinfachFb2ReaktionsStatus == "Oberfläche: bereit.");
        return hauptfenster;
    }

    /// <summary>The Details window, opened with the main window's button, on its Test tab.</summary>
    public static (MainWindow Hauptfenster, BetriebsDetailsFenster Details, MainWindowViewModel AnsichtModell) OeffneDetails()
    {
        var hauptfenster = StarteHauptfenster();
        Klicke(Knopf(hauptfenster, "Details"));
        var details = hauptfenster.OwnedWindows.OfType<BetriebsDetailsFenster>().Single();
        var ansichtModell = (MainWindowViewModel)hauptfenster.DataContext!;
        ansichtModell.SeitenTabIndex = 6;
        Dispatcher.UIThread.RunJobs();
        return (hauptfenster, details, ansichtModell);
    }

    /// <summary>The first button with this text in the area (a window, tab or panel).</summary>
    public static Button Knopf(ILogical bereich, string beschriftung) =>
        bereich.GetLogicalDescendants().OfType<Button>().First(knopf => Equals(knopf.Content, beschriftung));

    /// <summary>The button bound to this command (for buttons whose text changes).</summary>
    public static Button Knopf(ILogical bereich, ICommand befehl) =>
        bereich.GetLogicalDescendants().OfType<Button>().First(knopf => ReferenceEquals(knopf.Command, befehl));

    public static void Klicke(Button knopf)
    {
        // The automation peer clicks like a user: Click handlers and the bound command both run.
        ((ButtonAutomationPeer)ControlAutomationPeer.CreatePeerForElement(knopf)).Invoke();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Lets the UI thread run (async commands, CAT replies, delayed start steps) until the condition holds.</summary>
    public static void WarteBis(Func<bool> bedingung, int sekunden = 60)
    {
        var ende = DateTime.UtcNow.AddSeconds(sekunden);
        while (!bedingung() && DateTime.UtcNow < ende)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }

        Assert.True(bedingung());
    }

    /// <summary>Waits while the UI thread runs on its own, so the program's timers tick as they do in use.</summary>
    public static async Task WarteBisAsync(Func<bool> bedingung, int sekunden = 60)
    {
        var ende = DateTime.UtcNow.AddSeconds(sekunden);
        while (!bedingung() && DateTime.UtcNow < ende)
        {
            await Task.Delay(100);
        }

        Assert.True(bedingung());
    }
}
