/*
 * Records startup progress and failures in a plain-text log file and can show a native error box
 * for a fatal start error. Each entry is appended to startprotokoll.log in the data folder. It
 * gets a timestamp-and-area header, the message, and a dashed separator line.
 * RegistriereGlobaleFehlerbehandlung routes unhandled process exceptions and unobserved task
 * exceptions into the same log. Writing swallows its own failures, so it can be called from catch
 * blocks and event handlers without throwing.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Funkbruecke.App;

internal static class StartFehlerProtokoll
{
    private const uint MeldungOk = 0x00000000;
    /// <summary>
    /// Win32 MB_ICONERROR style; with no button flag the box shows just an OK button.
    /// </summary>
    private const uint MeldungFehlerSymbol = 0x00000010;
    /// <summary>
    /// Longer message texts are cut to 2600 characters and end with "\n...".
    /// </summary>
    private const int MaximaleFensterTextLaenge = 2600;

    /// <summary>
    /// Binds the Win32 MessageBoxW function and is called only after an OperatingSystem.IsWindows
    /// check.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int ZeigeNativeNachricht(
        nint fenster,
        string text,
        string titel,
        uint typ);

    public static void RegistriereGlobaleFehlerbehandlung()
    {
        AppDomain.CurrentDomain.UnhandledException += (_, ereignis) =>
        {
            // ExceptionObject is typed as object; non-Exception values are logged via ToString, or
            // as "Unbekannter Fehler" when null.
            if (ereignis.ExceptionObject is Exception fehler)
            {
                NotiereFehler("Unbehandelter Prozessfehler", fehler);
            }
            else
            {
                Schreibe("Unbehandelter Prozessfehler", ereignis.ExceptionObject?.ToString() ?? "Unbekannter Fehler");
            }
        };

        TaskScheduler.UnobservedTaskException += (_, ereignis) =>
        {
            NotiereFehler("Nicht beobachteter Hintergrundfehler", ereignis.Exception);
            // Marks the exception as observed after logging, so the runtime treats it as handled.
            ereignis.SetObserved();
        };
    }

    public static void NotiereHinweis(string bereich, string meldung)
    {
        Schreibe(bereich, meldung);
    }

    public static void NotiereFehler(string bereich, Exception fehler)
    {
        Schreibe(bereich, ErzeugeFehlertext(fehler));
    }

    public static void BehandleStartfehler(Exception fehler)
    {
        NotiereFehler("Startfehler", fehler);
        ZeigeWindowsFehlerfenster(fehler);
    }

    /// <summary>
    /// Resolves the folder, creates it if needed and appends on every call, so no file handle is
    /// held between entries. The empty catch means a failed write is silently dropped.
    /// </summary>
    private static void Schreibe(string bereich, string meldung)
    {
        try
        {
            var datenOrdner = ErmittleDatenOrdner();
            Directory.CreateDirectory(datenOrdner);
            var logPfad = Path.Combine(datenOrdner, "startprotokoll.log");
            // Example entry: "2024-05-01 10:00:00 +02:00 | Start", then the message line, then 78
            // dashes.
            var zeile = new StringBuilder()
                .Append(DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz"))
                .Append(" | ")
                .Append(bereich)
                .AppendLine()
                .AppendLine(meldung)
                .AppendLine(new string('-', 78))
                .ToString();
            File.AppendAllText(logPfad, zeile, Encoding.UTF8);
        }
        catch
        {
        }
    }

    private static string ErmittleDatenOrdner()
    {
        try
        {
            var anwendungsDaten = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!string.IsNullOrWhiteSpace(anwendungsDaten))
            {
                return Path.Combine(anwendungsDaten, "FunkBruecke");
            }
        }
        catch
        {
        }

        // Fallback when ApplicationData is empty or querying it throws: a "FunkBruecke-Daten"
        // folder next to the application binaries.
        return Path.Combine(AppContext.BaseDirectory, "FunkBruecke-Daten");
    }

    private static string ErzeugeFehlertext(Exception fehler)
    {
        // Exception.ToString repeats type and message but adds the stack trace and inner
        // exceptions.
        return new StringBuilder()
            .AppendLine(fehler.GetType().FullName)
            .AppendLine(fehler.Message)
            .AppendLine()
            .AppendLine(fehler.ToString())
            .ToString();
    }

    private static void ZeigeWindowsFehlerfenster(Exception fehler)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        try
        {
            // Computes the log path the same way Schreibe does, so the message box names the file
            // the entry was written to.
            var logPfad = Path.Combine(ErmittleDatenOrdner(), "startprotokoll.log");
            var text = "FunkBrücke konnte nicht gestartet werden.\n\n"
                + "Die Details wurden in diese Datei geschrieben:\n"
                + logPfad
                + "\n\n"
                + fehler.GetType().Name
                + ": "
                + fehler.Message;
            if (text.Length > MaximaleFensterTextLaenge)
            {
                text = text[..MaximaleFensterTextLaenge] + "\n...";
            }

            // No owner window is passed and the return value is ignored. The call blocks the
            // calling thread until the user dismisses the box.
            ZeigeNativeNachricht(nint.Zero, text, "FunkBrücke Startfehler", MeldungFehlerSymbol);
        }
        catch
        {
        }
    }
}
