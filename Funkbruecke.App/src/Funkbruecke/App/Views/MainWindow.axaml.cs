/*
 * Glue code for the main window: it keeps at most one open instance of each of several detail
 * windows, all bound to the main view model, and turns view-model flags into opened dialogs.
 * Whenever DataContext changes, the PropertyChanged subscription moves to the new view model, so
 * settings and about requests open their window and then reset the flag. After the window opens,
 * two background dispatcher posts run start-up data planning and a screenshot sequence driven by
 * environment variables. That sequence can select a main area, open detail windows and stage
 * sample data using fixed delays. A public method builds sample mesh map data and shows it in its
 * own window.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Funkbruecke.App.ViewModels;

namespace Funkbruecke.App.Views;

/// <summary>
/// Hauptfenster der begonnenen Funkbrücke-Oberfläche.
///
/// <para>
/// Diese Datei ist bewusst dünn gehalten: sie öffnet die verschiebbaren Detailfenster und verdrahtet das
/// Hauptfenster mit dem ViewModel, hält aber keine eigentliche fachliche Verarbeitung im GUI-Code.
/// </para>
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Each of these fields holds the currently open instance of its window, or null. The window's
    /// Closed handler sets the field back to null, so the next request creates a new window instead
    /// of activating a closed one.
    /// </summary>
    private GeraeteFenster? _geraeteFenster;
    private BetriebsDetailsFenster? _detailFenster;
    private AutomatikFenster? _automatikFenster;
    private EinstellungenFenster? _einstellungenFenster;
    private UeberFenster? _ueberFenster;
    private RcAbnahmeFenster? _rcAbnahmeFenster;
    /// <summary>
    /// The view model whose PropertyChanged this window is subscribed to, kept so the handler can
    /// be detached when DataContext changes.
    /// </summary>
    private MainWindowViewModel? _verbundenesAnsichtModell;

    public MainWindow()
    {
        // Loads the XAML layout before any handlers are attached.
        InitializeComponent();
        // Re-subscribes on every DataContext change, so the dialog flags of whichever view model
        // is current are observed.
        DataContextChanged += (_, _) => VerbindeDialogFensterMitAnsichtModell();
        // Both Opened handlers post at Background priority instead of running inline, so they run
        // after the pending opening work on the UI thread has been processed.
        Opened += (_, _) => Dispatcher.UIThread.Post(SetzeScreenshotTabsAusUmgebung, Avalonia.Threading.DispatcherPriority.Background);
        Opened += (_, _) => Dispatcher.UIThread.Post(PlaneStartdatenNachFensterstart, Avalonia.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// Detaching from the previous view model first keeps a view model that is set again from
    /// getting the handler twice. It also stops an old view model from opening windows here. If
    /// DataContext becomes null or another type, the field stays null and nothing is subscribed.
    /// </summary>
    private void VerbindeDialogFensterMitAnsichtModell()
    {
        if (_verbundenesAnsichtModell is not null)
            _verbundenesAnsichtModell.PropertyChanged -= AnsichtModell_PropertyChanged;

        _verbundenesAnsichtModell = DataContext as MainWindowViewModel;
        if (_verbundenesAnsichtModell is not null)
            _verbundenesAnsichtModell.PropertyChanged += AnsichtModell_PropertyChanged;
    }

    /// <summary>
    /// Reacts only when a dialog flag has become true. After opening the window it sets the flag
    /// back to false; if that assignment raises another notification, the true-check makes the
    /// handler return without opening anything. The settings branch returns early, so one
    /// notification handles at most one dialog.
    /// </summary>
    private void AnsichtModell_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not MainWindowViewModel ansichtModell) return;

        if (e.PropertyName == nameof(MainWindowViewModel.EinstellungenDialogSichtbar) && ansichtModell.EinstellungenDialogSichtbar)
        {
            OeffneEinstellungenFenster(ansichtModell);
            ansichtModell.EinstellungenDialogSichtbar = false;
            return;
        }

        if (e.PropertyName == nameof(MainWindowViewModel.UeberDialogSichtbar) && ansichtModell.UeberDialogSichtbar)
        {
            OeffneUeberFenster(ansichtModell);
            ansichtModell.UeberDialogSichtbar = false;
        }
    }

    /// <summary>
    /// Forwards to the view model only when DataContext already holds one; otherwise start data is
    /// not planned by this call.
    /// </summary>
    private void PlaneStartdatenNachFensterstart()
    {
        // Startvorgaben erfolgen erst nach dem Öffnen, damit das Hauptfenster und alle VM-Ereignisse
        // bereits vollständig verdrahtet sind.
        if (DataContext is MainWindowViewModel ansichtModell) ansichtModell.PlaneStartdatenNachFensterstart();
    }

    /// <summary>
    /// If DataContext is not yet a view model, waits 700 ms once and checks again. If it is still
    /// missing, the whole screenshot sequence is skipped. The area from the environment is applied
    /// before any detail window opens, so those windows show that area.
    /// </summary>
    private async void SetzeScreenshotTabsAusUmgebung()
    {
        if (DataContext is not MainWindowViewModel) await Task.Delay(700);
        if (DataContext is not MainWindowViewModel ansichtModell) return;
        UebernehmeHauptbereichAusUmgebung(ansichtModell);
        // App may have asked for the settings dialog before this window subscribed to the view
        // model; that request is answered now that the window is open.
        if (ansichtModell.EinstellungenDialogSichtbar)
        {
            OeffneEinstellungenFenster(ansichtModell);
            ansichtModell.EinstellungenDialogSichtbar = false;
        }
        // Each detail window opens only when its variable is exactly "1". Any other value,
        // including "true", leaves the window closed.
        if (Environment.GetEnvironmentVariable("FUNKBRUECKE_SCREENSHOT_DETAIL_FENSTER") == "1") OeffneDetailFenster(ansichtModell);
        if (Environment.GetEnvironmentVariable("FUNKBRUECKE_SCREENSHOT_GERAETE_FENSTER") == "1") OeffneGeraeteFenster(ansichtModell);

        if (Environment.GetEnvironmentVariable("FUNKBRUECKE_SCREENSHOT_AUTOMATIK_FENSTER") == "1") OeffneAutomatikFenster(ansichtModell);

        if (Environment.GetEnvironmentVariable("FUNKBRUECKE_SCREENSHOT_RC_FENSTER") == "1") OeffneRcAbnahmeFenster(ansichtModell);
        await FuehreScreenshotAktionAus(ansichtModell);
    }

    /// <summary>
    /// The trimmed check skips null, empty and whitespace-only values. Any other value is passed
    /// unchanged as the parameter of OeffneBereichCommand.
    /// </summary>
    private static void UebernehmeHauptbereichAusUmgebung(MainWindowViewModel ansichtModell)
    {
        // Der Screenshot zeigt einen bekannten Hauptbereich, bevor die einzelnen
        // Detailabschnitte innerhalb dieses Bereichs gezielt hervorgehoben werden.
        string? bereich = Environment.GetEnvironmentVariable("FUNKBRUECKE_SCREENSHOT_HAUPT_TAB");
        if (string.IsNullOrWhiteSpace(bereich)) return;
        ansichtModell.OeffneBereichCommand.Execute(bereich);
    }

    /// <summary>
    /// Looks for the first TabItem whose header text equals the variable's value, ignoring case,
    /// and hands its index to setzeIndex. For example, value "senden" against headers "Start",
    /// "Mesh", "Senden" calls setzeIndex(2). Items that are not TabItem, or that have a null
    /// header, are skipped. If nothing matches, setzeIndex is never called.
    /// </summary>
    private static void SetzeTabAusUmgebung(TabControl tabControl, string variablenName, Action<int> setzeIndex)
    {
        string? gewuenschterTab = Environment.GetEnvironmentVariable(variablenName);
        if (string.IsNullOrWhiteSpace(gewuenschterTab)) return;

        for (int index = 0; index < tabControl.Items.Count; index++)
            if (tabControl.Items[index] is TabItem tabItem && tabItem.Header?.ToString()?.Equals(gewuenschterTab, StringComparison.OrdinalIgnoreCase) == true)
            {
                setzeIndex(index);
                return;
            }
    }

    /// <summary>
    /// The action is trimmed and compared ignoring case against fixed names. Each block is a
    /// separate if, but the names all differ, so at most one block does work. Every block catches
    /// and logs its own exceptions, so a failing step is recorded in the start error log and not
    /// passed up to the async void caller.
    /// </summary>
    private async Task FuehreScreenshotAktionAus(MainWindowViewModel ansichtModell)
    {
        // Reproduzierbare UI-Varianten für die Nutzeranleitung.
        string? aktion = Environment.GetEnvironmentVariable("FUNKBRUECKE_SCREENSHOT_AKTION");
        if (string.IsNullOrWhiteSpace(aktion)) return;
        string screenshotAktion = aktion.Trim();
        StartFehlerProtokoll.NotiereHinweis("Screenshot", $"Screenshotaktion erkannt: {screenshotAktion}.");

        if (screenshotAktion.Equals("Uebersicht", StringComparison.OrdinalIgnoreCase)
            || screenshotAktion.Equals("Senden", StringComparison.OrdinalIgnoreCase)
            || screenshotAktion.Equals("Mesh", StringComparison.OrdinalIgnoreCase)
            || screenshotAktion.Equals("Betriebsstart", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                // The 500 ms pause after preparing gives the view time to render the prepared
                // state before a screenshot is taken.
                ansichtModell.BereiteBedienungsScreenshotVor(screenshotAktion);
                await Task.Delay(500);
            }
            catch (Exception ausnahme)
            {
                StartFehlerProtokoll.NotiereFehler("Screenshot", ausnahme);
            }
        }

        // "Mesh-Karte" matches none of the other blocks, so this return only ends the method
        // early; no main-window action runs for it.
        if (screenshotAktion.Equals("Mesh-Karte", StringComparison.OrdinalIgnoreCase)) return;

        if (screenshotAktion.Equals("FB2-Auftrag", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Auftrag-Screenshotaktion beginnt.");
                await Task.Delay(500);
                // Sample data is set only after a 500 ms pause and then marked with the action
                // name, so the view model can highlight the section that belongs to this action.
                ansichtModell.BereiteFb2MvpSendeauftragScreenshotVor();
                ansichtModell.MarkiereFb2MvpScreenshotSchwerpunkt(screenshotAktion);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Auftrag-Beispieldaten gesetzt.");
                await Task.Delay(500);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Auftrag-Screenshotaktion fertig.");
            }
            catch (Exception ausnahme)
            {
                StartFehlerProtokoll.NotiereFehler("Screenshot", ausnahme);
            }
        }

        if (screenshotAktion.Equals("FB2-Test-TX", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Test-TX-Screenshotaktion beginnt.");
                await Task.Delay(500);
                ansichtModell.BereiteFb2MvpSendeauftragScreenshotVor();
                ansichtModell.MarkiereFb2MvpScreenshotSchwerpunkt(screenshotAktion);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Test-TX-Beispieldaten gesetzt.");
                await Task.Delay(500);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Test-TX-Screenshotaktion fertig.");
            }
            catch (Exception ausnahme)
            {
                StartFehlerProtokoll.NotiereFehler("Screenshot", ausnahme);
            }
        }

        if (screenshotAktion.Equals("FB2-Rundlauf", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Rundlauf-Screenshotaktion beginnt.");
                await Task.Delay(500);
                ansichtModell.BereiteFb2MvpSendeauftragScreenshotVor();
                ansichtModell.MarkiereFb2MvpScreenshotSchwerpunkt(screenshotAktion);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Rundlauf-Beispieldaten gesetzt.");
                await Task.Delay(500);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Rundlauf-Screenshotaktion fertig.");
            }
            catch (Exception ausnahme)
            {
                StartFehlerProtokoll.NotiereFehler("Screenshot", ausnahme);
            }
        }

        if (screenshotAktion.Equals("FB2-Timeout", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Timeout-Screenshotaktion beginnt.");
                await Task.Delay(500);
                ansichtModell.BereiteFb2MvpSendeauftragScreenshotVor();
                ansichtModell.MarkiereFb2MvpScreenshotSchwerpunkt(screenshotAktion);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Timeout-Beispieldaten gesetzt.");
                await Task.Delay(500);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-Timeout-Screenshotaktion fertig.");
            }
            catch (Exception ausnahme)
            {
                StartFehlerProtokoll.NotiereFehler("Screenshot", ausnahme);
            }
        }

        if (screenshotAktion.Equals("FB2-QSO", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-QSO-Assistent-Screenshotaktion beginnt.");
                await Task.Delay(500);
                ansichtModell.BereiteFb2MvpSendeauftragScreenshotVor();
                ansichtModell.MarkiereFb2MvpScreenshotSchwerpunkt(screenshotAktion);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-QSO-Assistent-Beispieldaten gesetzt.");
                // Waits 28 seconds, then sets and marks the sample data a second time. As the log
                // text says, this restores it after a reload that happened during the wait, and
                // only then scrolls to the QSO assistant section.
                await Task.Delay(28000);
                ansichtModell.BereiteFb2MvpSendeauftragScreenshotVor();
                ansichtModell.MarkiereFb2MvpScreenshotSchwerpunkt(screenshotAktion);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-QSO-Assistent-Beispieldaten nach Nachladung erneut gesetzt.");
                await Task.Delay(500);
                await ScrolleScreenshotZuFb2MvpQsoAssistent();
                await Task.Delay(500);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-QSO-Assistent-Screenshotaktion fertig.");
            }
            catch (Exception ausnahme)
            {
                StartFehlerProtokoll.NotiereFehler("Screenshot", ausnahme);
            }
        }

        if (screenshotAktion.Equals("FB2-harte-Freigabe", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-harte-Freigabe-Screenshotaktion beginnt.");
                await Task.Delay(500);
                // Unlike the other FB2 actions, this one prepares the sample data but does not
                // call MarkiereFb2MvpScreenshotSchwerpunkt before scrolling.
                ansichtModell.BereiteFb2MvpSendeauftragScreenshotVor();
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-harte-Freigabe-Beispieldaten gesetzt.");
                await Task.Delay(500);
                await ScrolleScreenshotZuFb2MvpHarteTestTxFreigabe();
                await Task.Delay(500);
                StartFehlerProtokoll.NotiereHinweis("Screenshot", "FB2-harte-Freigabe-Screenshotaktion fertig.");
            }
            catch (Exception ausnahme)
            {
                StartFehlerProtokoll.NotiereFehler("Screenshot", ausnahme);
            }
        }

    }

    private void OeffneMeshKarte_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel ansichtModell) return;
        OeffneMeshKarte(ansichtModell);
    }

    /// <summary>
    /// Map windows are not tracked in a field: each call creates a new window with a new view model
    /// from ErzeugeMeshKartenFensterViewModel, so repeated clicks open several maps.
    /// </summary>
    private void OeffneMeshKarte(MainWindowViewModel ansichtModell)
    {
        var kartenfenster = new MeshKartenFenster { DataContext = ansichtModell.ErzeugeMeshKartenFensterViewModel() };
        kartenfenster.Show(this);
    }

    private void OeffneGeraeteFenster_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel ansichtModell) return;
        OeffneGeraeteFenster(ansichtModell);
    }

    /// <summary>
    /// Single-instance pattern shared by the device, automation, RC, detail, settings and about
    /// windows. The first call creates the window with the shared main view model and shows it with
    /// this window as owner. Later calls while it is open only bring it to the front.
    /// </summary>
    private void OeffneGeraeteFenster(MainWindowViewModel ansichtModell)
    {
        if (_geraeteFenster is null)
        {
            _geraeteFenster = new GeraeteFenster { DataContext = ansichtModell };
            _geraeteFenster.Closed += (_, _) => _geraeteFenster = null;
            _geraeteFenster.Show(this);
            return;
        }

        _geraeteFenster.Activate();
    }

    private void OeffneAutomatikFenster_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel ansichtModell) return;
        OeffneAutomatikFenster(ansichtModell);
    }

    private void OeffneAutomatikFenster(MainWindowViewModel ansichtModell)
    {
        if (_automatikFenster is null)
        {
            _automatikFenster = new AutomatikFenster { DataContext = ansichtModell };
            _automatikFenster.Closed += (_, _) => _automatikFenster = null;
            _automatikFenster.Show(this);
            return;
        }

        _automatikFenster.Activate();
    }

    private void OeffneRcAbnahmeFenster_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MainWindowViewModel ansichtModell) OeffneRcAbnahmeFenster(ansichtModell);
    }

    private void OeffneRcAbnahmeFenster(MainWindowViewModel ansichtModell)
    {
        if (_rcAbnahmeFenster is null)
        {
            _rcAbnahmeFenster = new RcAbnahmeFenster { DataContext = ansichtModell };
            _rcAbnahmeFenster.Closed += (_, _) => _rcAbnahmeFenster = null;
            _rcAbnahmeFenster.Show(this);
            return;
        }
        _rcAbnahmeFenster.Activate();
    }

    private void OeffneDetailFenster_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel ansichtModell) return;
        // A string Tag on the clicked control selects that area first, so the detail window opens
        // or is activated already showing it. Without a string Tag, the current area is kept.
        if (sender is Control { Tag: string bereich }) ansichtModell.OeffneBereichCommand.Execute(bereich);
        OeffneDetailFenster(ansichtModell);
    }

    private void OeffneDetailFenster(MainWindowViewModel ansichtModell)
    {
        if (_detailFenster is null)
        {
            _detailFenster = new BetriebsDetailsFenster { DataContext = ansichtModell };
            _detailFenster.Closed += (_, _) => _detailFenster = null;
            _detailFenster.Show(this);
            return;
        }

        _detailFenster.Activate();
    }

    private void OeffneEinstellungenFenster(MainWindowViewModel ansichtModell)
    {
        // Same single-instance pattern as the other windows, written on one line: create, clear
        // the field on Closed, show with this window as owner, or else activate the open one.
        if (_einstellungenFenster is null) { _einstellungenFenster = new EinstellungenFenster { DataContext = ansichtModell }; _einstellungenFenster.Closed += (_, _) => _einstellungenFenster = null; _einstellungenFenster.Show(this); return; }
        _einstellungenFenster.Activate();
    }

    private void OeffneUeberFenster(MainWindowViewModel ansichtModell)
    {
        if (_ueberFenster is null) { _ueberFenster = new UeberFenster { DataContext = ansichtModell }; _ueberFenster.Closed += (_, _) => _ueberFenster = null; _ueberFenster.Show(this); return; }
        _ueberFenster.Activate();
    }

    /// <summary>Öffnet das reale Karten-Fenster mit Testdaten, damit Überlappung und Lesbarkeit prüfbar bleiben.</summary>
    public void OeffneMeshKarteFuerScreenshot()
    {
        StartFehlerProtokoll.NotiereHinweis("Screenshot", "Mesh-Karte-Testdaten werden vorbereitet.");
        // All timestamps come from this one instant. The station ages are 0 min, 6 min, 42 min and
        // 2 h, and each profile carries 86400 (one day in seconds).
        var jetzt = DateTimeOffset.UtcNow;
        var paketsnapshots = new[]
        {
            new Funkbruecke.Core.Kern.MeshStationsProfilKurzpaket("JALDAVAN/P", "Jonas Testfeld", "JO31KM11AA", "Essen", "Yaesu FT-991A", "Drahtantenne", "eigene Station", jetzt.ToUnixTimeSeconds(), 86400, null),
            new Funkbruecke.Core.Kern.MeshStationsProfilKurzpaket("DL1ABC", "Anna Beispiel", "JO31NL", "Bochum", "IC-7300", "Dipol", "direkter Nachbar", (jetzt - TimeSpan.FromMinutes(6)).ToUnixTimeSeconds(), 86400, null),
            new Funkbruecke.Core.Kern.MeshStationsProfilKurzpaket("DB0NFB", "Notfunk Bake", "JO42AB12CD", "Nord", "Gateway", "Rundstrahler", "Zielstation", (jetzt - TimeSpan.FromMinutes(42)).ToUnixTimeSeconds(), 86400, null),
            new Funkbruecke.Core.Kern.MeshStationsProfilKurzpaket("DK5XYZ", "Klaus Muster", "JO30WX", "Wuppertal", "FT-991A", "Vertikal", "Verlauf", (jetzt - TimeSpan.FromHours(2)).ToUnixTimeSeconds(), 86400, null)
        };
        // Four links with different quality values, ages and modulation labels, so the map shows
        // several kinds of connection at once.
        var links = new[]
        {
            new Funkbruecke.Core.Kern.MeshLink("JALDAVAN/P", "DL1ABC", 94, 210, 1, 94, jetzt - TimeSpan.FromMinutes(3), true, "16-MFSK"),
            new Funkbruecke.Core.Kern.MeshLink("DL1ABC", "DB0NFB", 91, 220, 2, 92, jetzt - TimeSpan.FromMinutes(4), true, "8-MFSK"),
            new Funkbruecke.Core.Kern.MeshLink("JALDAVAN/P", "DK5XYZ", 62, 850, 12, 70, jetzt - TimeSpan.FromHours(2), true, "2-FSK"),
            new Funkbruecke.Core.Kern.MeshLink("DK5XYZ", "DB0NFB", 74, 430, 6, 78, jetzt - TimeSpan.FromMinutes(18), true, "4-FSK")
        };
        StartFehlerProtokoll.NotiereHinweis("Screenshot", "Mesh-Karte-Testdaten werden aufbereitet.");
        // The first argument is the own station and the fifth is the target station, both taken
        // from the profiles above. The remaining time spans and count are passed unchanged to
        // MeshKartenAufbereitung.Erzeuge.
        var daten = Funkbruecke.Core.Kern.MeshKartenAufbereitung.Erzeuge("JALDAVAN/P", paketsnapshots, links, "DB0NFB", jetzt, TimeSpan.FromMinutes(30), 6, TimeSpan.FromHours(24));
        StartFehlerProtokoll.NotiereHinweis("Screenshot", "Mesh-Karte-Fenster wird erzeugt.");
        // The view model receives a callback that ignores its argument and does nothing. The
        // window is shown without an owner, unlike the windows opened from the main window.
        var fenster = new MeshKartenFenster { DataContext = new ViewModels.MeshKartenFensterViewModel(daten, _ => { }) };
        StartFehlerProtokoll.NotiereHinweis("Screenshot", "Mesh-Karte-Fenster wird angezeigt.");
        fenster.Show();
        StartFehlerProtokoll.NotiereHinweis("Screenshot", "Mesh-Karte-Fenster wurde angezeigt.");
    }

    /// <summary>
    /// Each of these methods only writes a log note through
    /// NotiereEntfernteHauptfensterScreenshotMarke. None of them scrolls the main window.
    /// </summary>
    private void ScrolleScreenshotZuFb2MvpSendeauftrag()
    {
        NotiereEntfernteHauptfensterScreenshotMarke("FB2-MVP-Sendeauftrag");
    }

    private void ScrolleScreenshotZuFb2MvpRxNachweis()
    {
        NotiereEntfernteHauptfensterScreenshotMarke("FB2-MVP-RX-Nachweis");
    }

    private void ScrolleScreenshotZuFb2MvpTestTx()
    {
        NotiereEntfernteHauptfensterScreenshotMarke("FB2-MVP-Test-TX");
    }

    private void ScrolleScreenshotZuFb2MvpRundlauf()
    {
        NotiereEntfernteHauptfensterScreenshotMarke("FB2-MVP-Rundlauf");
    }

    private void ScrolleScreenshotZuFb2MvpTimeout()
    {
        NotiereEntfernteHauptfensterScreenshotMarke("FB2-MVP-Timeouts");
    }

    /// <summary>
    /// The 50 ms delay keeps these methods awaitable, so the screenshot sequence waits for them
    /// like any other step.
    /// </summary>
    private async Task ScrolleScreenshotZuFb2MvpQsoAssistent()
    {
        NotiereEntfernteHauptfensterScreenshotMarke("FB2-MVP-QSO-Assistent");
        await Task.Delay(50);
    }

    private async Task ScrolleScreenshotZuFb2MvpHarteTestTxFreigabe()
    {
        NotiereEntfernteHauptfensterScreenshotMarke("FB2-MVP-harte Test-TX-Freigabe");
        await Task.Delay(50);
    }

    /// <summary>
    /// Logs under the "Screenshot" source that the named scroll mark was skipped, because the
    /// detail views are in the separate detail window.
    /// </summary>
    private static void NotiereEntfernteHauptfensterScreenshotMarke(string name)
    {
        StartFehlerProtokoll.NotiereHinweis("Screenshot", $"{name}: Hauptfenster-Scrollmarke übersprungen, Detailansichten liegen im separaten Detailfenster.");
    }
}
