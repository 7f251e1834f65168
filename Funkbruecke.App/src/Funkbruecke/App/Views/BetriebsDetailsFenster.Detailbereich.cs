/*
 * Assembles the detail area of the window as a vertical stack of text rows, all bound by property
 * path and resolved against the data context the panel inherits once placed. ErstelleDetailsPanel
 * builds a header grid and the rows in display order. ErstelleText creates each bound row with its
 * style classes. Some rows also bind their visibility to a separate flag.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace Funkbruecke.App.Views;

/// <summary>
/// Detail-Fenster einer Betriebsstelle. Alle angezeigten Werte kommen
/// per Bindung aus dem Datenkontext.
/// </summary>
public partial class BetriebsDetailsFenster : Window
{
    /// <summary>
    /// Baut den Detailbereich: Kopfzeile mit Titel und Kennung rechts,
    /// darunter kleine Zeilen, von denen einige nur bei vorhandenem Wert
    /// sichtbar sind.
    /// </summary>
    private static Control ErstelleDetailsPanel()
    {
        var panel = new StackPanel { Spacing = 3 };

        // "*,Auto" gives the title all remaining width and the identifier only the width it needs,
        // so the identifier stays at the right edge.
        var kopf = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8,
        };

        var titel = new TextBlock();
        titel.Classes.Add("h2");
        titel.Bind(TextBlock.TextProperty, new Binding("Anzeigename"));
        kopf.Children.Add(titel);

        var kennung = ErstelleText("MacAdresse", "klein", "mono");
        // Without this both text blocks would sit in column 0 and overlap.
        Grid.SetColumn(kennung, 1);
        kopf.Children.Add(kennung);

        panel.Children.Add(kopf);

        panel.Children.Add(ErstelleText("ZustandText", "klein"));
        panel.Children.Add(ErstelleText("IpAdresse", "klein", "mono"));
        panel.Children.Add(ErstelleText("UsbPfad", "klein", "mono"));

        var seriennummer = ErstelleText("Seriennummer", "klein", "mono");
        // The text binding alone does not hide an empty row, so visibility follows its own flag.
        seriennummer.Bind(IsVisibleProperty, new Binding("HatSeriennummer"));
        panel.Children.Add(seriennummer);

        // Der Fehler ist nur bei einer Stoerung sichtbar.
        var fehler = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
        };
        fehler.Classes.Add("klein");
        fehler.Bind(TextBlock.TextProperty, new Binding("FehlerText"));
        fehler.Bind(IsVisibleProperty, new Binding("HatFehler"));
        // Together with wrapping, this caps a long error text at two lines.
        fehler.MaxLines = 2;
        panel.Children.Add(fehler);

        panel.Children.Add(ErstelleText("LetzterAustauschText", "klein"));

        var treiber = ErstelleText("TreiberVersion", "klein", "mono");
        treiber.Bind(IsVisibleProperty, new Binding("HatTreiberVersion"));
        panel.Children.Add(treiber);

        return panel;
    }

    /// <summary>
    /// Classes are added in the order given. The binding path is only resolved once the block has a
    /// data context.
    /// </summary>
    private static TextBlock ErstelleText(string pfad, params string[] klassen)
    {
        var text = new TextBlock();
        foreach (var klasse in klassen)
        {
            text.Classes.Add(klasse);
        }
        text.Bind(TextBlock.TextProperty, new Binding(pfad));
        return text;
    }
}
