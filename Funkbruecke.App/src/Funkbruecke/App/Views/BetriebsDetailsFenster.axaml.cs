/*
 * Code-behind for a details window with a close button and a button that opens a mesh map window
 * built from the main window's view model. When the window opens, it may also scroll the test
 * scroll viewer to an offset taken from an environment variable, queued on the UI thread after a
 * delay.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Funkbruecke.App.ViewModels;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Funkbruecke.App.Views;

public partial class BetriebsDetailsFenster : Window
{
    /// <summary>
    /// Initialisiert das Detailfenster.
    /// </summary>
    public BetriebsDetailsFenster()
    {
        InitializeComponent();

        Opened += (_, _) =>
        {
            PlaneScreenshotScrollposition();
        };
    }

    private void Schliessen_Click(
        object? sender,
        RoutedEventArgs e)
    {
        Close();
    }

    private void OeffneMeshKarte_Click(
        object? sender,
        RoutedEventArgs e)
    {
        // Without the main view model there is no source for the map data, so the click does
        // nothing.
        if (DataContext is not MainWindowViewModel viewModel)
        {
            return;
        }

        var fenster = new MeshKartenFenster
        {
            DataContext = viewModel.ErzeugeMeshKartenFensterViewModel()
        };

        // Passing this window makes it the owner of the map window.
        fenster.Show(this);
    }

    private void PlaneScreenshotScrollposition()
    {
        var rawOffset = Environment.GetEnvironmentVariable("FUNKBRUECKE_SCREENSHOT_TEST_SCROLL_OFFSET");
        // Parsing uses the invariant culture, so "250.5" means 250.5 pixels on any system locale;
        // a missing, unparsable, zero or negative value leaves the scroll position unchanged.
        if (!double.TryParse(
                rawOffset,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out var offset)
            || offset <= 0)
        {
            return;
        }

        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await Task.Delay(700);

            // Only the vertical offset is replaced; the current horizontal offset is kept.
            TestScrollViewer.Offset = new Avalonia.Vector(
                TestScrollViewer.Offset.X,
                offset);

            StartFehlerProtokoll.NotiereHinweis(
                "Screenshot",
                $"Test-Reiter auf {offset:0}px gescrollt.");
        }, DispatcherPriority.Background);
    }
}
