using System.Reflection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Funkbruecke.Tests.App;

[assembly: AvaloniaTestApplication(typeof(TestAnwendung))]

namespace Funkbruecke.Tests.App;

/// <summary>
/// Starts the program's own App headless under a desktop lifetime, as Program.Main does, so that
/// App.OnFrameworkInitializationCompleted builds the main window with its view model. The data
/// folder (ApplicationData, read from XDG_CONFIG_HOME) is a fresh temp folder, so the start log
/// and the database of the tests never touch the user's data.
/// </summary>
public static class TestAnwendung
{
    public static string DatenOrdner { get; } =
        Path.Combine(Path.GetTempPath(), "funkbruecke-fenstertests-" + Guid.NewGuid().ToString("N"));

    /// <summary>Lifetime of the application of the running test (each test gets its own).</summary>
    public static IClassicDesktopStyleApplicationLifetime Desktop { get; private set; } = null!;

    public static AppBuilder BuildAvaloniaApp()
    {
        // .NET reports ApplicationData only if the folder exists, as ~/.config does on a desktop.
        Directory.CreateDirectory(DatenOrdner);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DatenOrdner);
        return AppBuilder.Configure<Funkbruecke.App.App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions())
            // What SetupWithLifetime does for Program.Main: the builder hands this lifetime to the App
            // before it is initialized (the headless session itself only calls SetupWithoutStarting).
            .AfterPlatformServicesSetup(builder => typeof(AppBuilder)
                .GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(builder, Desktop = new ClassicDesktopStyleApplicationLifetime()));
    }
}
