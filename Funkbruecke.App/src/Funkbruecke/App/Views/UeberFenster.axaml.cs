/*
 * Avalonia window code-behind that loads its markup and closes itself when its routed-event
 * handler runs.
 */
using Avalonia.Controls;

namespace Funkbruecke.App.Views;

public partial class UeberFenster : Window
{
    public UeberFenster()
    {
        InitializeComponent();
    }

    private void Schliessen_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close();
    }
}
