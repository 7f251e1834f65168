/*
 * Avalonia window that builds its controls from markup when constructed and closes itself when its
 * click handler runs.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Funkbruecke.App.Views;

public partial class RcAbnahmeFenster : Window
{
    public RcAbnahmeFenster()
    {
        // Without this call the markup is never loaded, so the window shows no controls.
        InitializeComponent();
    }

    private void Schliessen_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
