/*
 * Avalonia window whose click handler simply closes it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Funkbruecke.App.Views;

public partial class GeraeteFenster : Window
{
    public GeraeteFenster()
    {
        // Loads the window's XAML layout before any of its controls are used.
        InitializeComponent();
    }

    private void Schliessen_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
