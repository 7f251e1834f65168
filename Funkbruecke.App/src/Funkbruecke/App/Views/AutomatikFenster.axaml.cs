/*
 * Avalonia window code-behind that builds its XAML layout and closes the window from a click
 * handler.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Funkbruecke.App.Views
{
    public partial class AutomatikFenster : Window
    {
        public AutomatikFenster()
        {
            // Builds the XAML-declared controls for this window.
            this.InitializeComponent();
        }

        private void Schliessen_Click(object? sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
