/*
 * Starts the desktop application and builds its main window. Under a classic desktop lifetime it
 * logs progress to StartFehlerProtokoll and initializes local storage in a database file under the
 * user's application-data folder. It then creates the main view model, preselects tabs from
 * environment variables and shows the main window. It can also schedule a delayed opening of the
 * mesh map for screenshots. Any failure in this sequence is logged and rethrown.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Funkbruecke.App.ViewModels;
using Funkbruecke.App.Views;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App;

public partial class App : Avalonia.Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            try
            {
                // This is the same "FunkBruecke" folder that StartFehlerProtokoll uses for its log
                // whenever ApplicationData is available, so the database and startprotokoll.log
                // sit side by side. Unlike the log, there is no fallback here if the folder path
                // is empty.
                var datenOrdner = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "FunkBruecke");
                var datenbankPfad = Path.Combine(datenOrdner, "funkbruecke.db");
                StartFehlerProtokoll.NotiereHinweis("Initialisierung", $"Datenbank wird vorbereitet: {datenbankPfad}");

                var lokalerSpeicherBootstrap = new LokalerSpeicherBootstrap();
                // Storage is initialized before the view model is constructed. An exception here
                // skips window creation and goes to the catch below.
                lokalerSpeicherBootstrap.Initialisiere(datenbankPfad);

                var ansichtModell = new MainWindowViewModel();
                // Tab indices are applied to the view model before it is bound to the window.
                SetzeScreenshotTabsAusUmgebung(ansichtModell);
                var hauptfenster = new MainWindow
                {
                    DataContext = ansichtModell
                };
                desktop.MainWindow = hauptfenster;
                // Only subscribes to Startup when the screenshot action is requested, so it needs
                // the already created window instance.
                PlaneMeshKartenScreenshotAktion(desktop, hauptfenster);
                StartFehlerProtokoll.NotiereHinweis("Initialisierung", "Hauptfenster wurde erzeugt.");
            }
            catch (Exception fehler)
            {
                StartFehlerProtokoll.NotiereFehler("Initialisierung", fehler);
                // Rethrowing lets the exception leave StartWithClassicDesktopLifetime, where
                // Program.Main catches it, calls BehandleStartfehler and returns exit code 1.
                throw;
            }
        }

        // Reached only when no exception occurred above, and also for lifetimes other than classic
        // desktop, which skip all setup.
        base.OnFrameworkInitializationCompleted();
    }

    private static void PlaneMeshKartenScreenshotAktion(
        IClassicDesktopStyleApplicationLifetime desktop,
        MainWindow hauptfenster)
    {
        // Unset variable gives null and fails the comparison, so nothing is scheduled. "
        // mesh-karte " matches after trimming and case-insensitive comparison.
        var aktion = Environment.GetEnvironmentVariable("FUNKBRUECKE_SCREENSHOT_AKTION")?.Trim();
        if (!string.Equals(aktion, "Mesh-Karte", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        StartFehlerProtokoll.NotiereHinweis(
            "Screenshot",
            "Mesh-Karte-Screenshotaktion für Desktop-Startup geplant.");

        // The handler is an async lambda on an event, so exceptions thrown after the await would
        // not reach any caller; the inner catch logs them instead. It waits 2400 ms after desktop
        // startup before opening the mesh map.
        desktop.Startup += async (_, _) =>
        {
            try
            {
                StartFehlerProtokoll.NotiereHinweis(
                    "Screenshot",
                    "Mesh-Karte-Screenshotaktion aus Desktop-Startup beginnt.");
                await Task.Delay(2400);
                hauptfenster.OeffneMeshKarteFuerScreenshot();
                StartFehlerProtokoll.NotiereHinweis(
                    "Screenshot",
                    "Mesh-Karte-Fenster aus Desktop-Startup geöffnet.");
            }
            catch (Exception fehler)
            {
                StartFehlerProtokoll.NotiereFehler("Screenshot", fehler);
            }
        };
    }

    private static void SetzeScreenshotTabsAusUmgebung(MainWindowViewModel ansichtModell)
    {
        // Example: FUNKBRUECKE_SCREENSHOT_HAUPT_TAB set to " logbuch " matches "Logbuch" and sets
        // index 2. An unknown or empty value yields null and leaves the index unchanged.
        if (ErmittleTabIndexAusUmgebung(
            "FUNKBRUECKE_SCREENSHOT_HAUPT_TAB",
            ("Einfach", 0),
            ("Betrieb", 1),
            ("Logbuch", 2),
            ("Formulare", 3),
            ("Diagnose", 4),
            ("Einstellungen", 5)) is { } hauptTab)
        {
            ansichtModell.HauptTabIndex = hauptTab;
        }

        if (ErmittleTabIndexAusUmgebung(
            "FUNKBRUECKE_SCREENSHOT_SEITEN_TAB",
            ("Netz", 0),
            ("Mesh", 1),
            ("TX", 2),
            ("Dateien", 3),
            ("Makros", 4),
            ("Audio", 5),
            ("Test", 6),
            ("Protokoll", 7)) is { } seitenTab)
        {
            ansichtModell.SeitenTabIndex = seitenTab;
        }

        if (ErmittleTabIndexAusUmgebung(
            "FUNKBRUECKE_SCREENSHOT_EINSTELLUNGEN_TAB",
            ("Station", 0),
            ("CAT", 1),
            ("Audio", 2),
            ("Frequenz", 3),
            ("Sicherheit", 4),
            ("Mesh", 5)) is { } einstellungenTab)
        {
            // Choosing a settings tab also makes the settings dialog visible; otherwise the index
            // would apply to a hidden dialog.
            ansichtModell.EinstellungenDialogSichtbar = true;
            ansichtModell.EinstellungenTabIndex = einstellungenTab;
        }
    }

    /// <summary>
    /// Returns null for an unset or whitespace-only variable and for a name absent from the list.
    /// Otherwise the first tab whose name equals the trimmed value, ignoring case, wins.
    /// </summary>
    private static int? ErmittleTabIndexAusUmgebung(
        string variablenName,
        params (string Name, int Index)[] tabs)
    {
        var wert = Environment.GetEnvironmentVariable(variablenName);
        if (string.IsNullOrWhiteSpace(wert))
        {
            return null;
        }

        foreach (var tab in tabs)
        {
            if (tab.Name.Equals(wert.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return tab.Index;
            }
        }

        return null;
    }
}
