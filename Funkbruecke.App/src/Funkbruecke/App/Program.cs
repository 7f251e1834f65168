using Avalonia;
using Avalonia.Logging;

namespace Funkbruecke.App;

/// <summary>
/// Process entry point; every startup step is written to the start log.
/// </summary>
sealed class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static int Main(string[] args)
    {
        // Registered first so that failures during Avalonia setup still reach the log.
        StartFehlerProtokoll.RegistriereGlobaleFehlerbehandlung();
        StartFehlerProtokoll.NotiereHinweis("Start", "FunkBrücke wird gestartet.");

        try
        {
            StartFehlerProtokoll.NotiereHinweis("Start", "Avalonia-Laufzeit wird vorbereitet.");
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
            StartFehlerProtokoll.NotiereHinweis("Start", "FunkBrücke wurde beendet.");
            return 0;
        }
        catch (Exception fehler)
        {
            // Logs the error and, only on Windows, shows a dialog; exit code 1 marks the failed
            // start.
            StartFehlerProtokoll.BehandleStartfehler(fehler);
            return 1;
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace(LogEventLevel.Warning);
}
