/*
 * Loads the window's markup on construction and closes the window whenever the click handler runs.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Funkbruecke.App.ViewModels;

namespace Funkbruecke.App.Views;

public partial class EinstellungenFenster : Window
{
    public EinstellungenFenster()
    {
        InitializeComponent();
    }

    private void Schliessen_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
