using Avalonia;
using Avalonia.Headless;
using Funkbruecke.Tests.App;

[assembly: AvaloniaTestApplication(typeof(TestAnwendung))]

namespace Funkbruecke.Tests.App;

/// <summary>
/// Starts the program's own App headless for the window tests. The data folder (ApplicationData,
/// read from XDG_CONFIG_HOME) points at a fresh temp folder, so the start log and the database of
/// the tests never touch the user's data.
/// </summary>
public static class TestAnwendung
{
    public static string DatenOrdner { get; } =
        Path.Combine(Path.GetTempPath(), "funkbruecke-fenstertests-" + Guid.NewGuid().ToString("N"));

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DatenOrdner);
        return AppBuilder.Configure<Funkbruecke.App.App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
