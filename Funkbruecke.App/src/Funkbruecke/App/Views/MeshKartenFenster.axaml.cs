/*
 * Avalonia window that loads its XAML layout when constructed and closes itself from a click
 * handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.Steuerelemente;
using Funkbruecke.App.ViewModels;

namespace Funkbruecke.App.Views;

public partial class MeshKartenFenster : Window
{
    public MeshKartenFenster()
    {
        // Builds the controls declared in the XAML markup.
        InitializeComponent();
    }

    private void Schliessen_Click(object? sender, RoutedEventArgs e) => Close();
}
