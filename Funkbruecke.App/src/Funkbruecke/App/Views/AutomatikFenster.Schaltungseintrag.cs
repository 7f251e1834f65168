/*
 * Builds in code one entry of the list of recent AUTOMATIK switchings: a vertical stack with a
 * three-column header grid followed by text lines. ErstelleText creates each line as a small
 * TextBlock bound by path to the entry's DataContext.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace Funkbruecke.App.Views;

public partial class AutomatikFenster : Window
{
    // Vorlage für einen Eintrag der Liste der letzten AUTOMATIK-Schaltungen.
    private static Control ErstelleSchaltungsEintrag()
    {
        var eintrag = new StackPanel { Spacing = 2 };

        // Fixed 92 and 80 pixel columns keep time and status aligned across entries, while the
        // title fills the remaining width.
        var kopfzeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(92, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(80, GridUnitType.Pixel))
            },
            ColumnSpacing = 8
        };
        eintrag.Children.Add(kopfzeile);

        var zeit = ErstelleText("Zeit", mono: true);
        // No Grid.SetColumn is needed here because the column defaults to 0.
        kopfzeile.Children.Add(zeit);

        var titel = ErstelleText("Titel", mono: false);
        Grid.SetColumn(titel, 1);
        kopfzeile.Children.Add(titel);

        var status = ErstelleText("Status", mono: true);
        Grid.SetColumn(status, 2);
        kopfzeile.Children.Add(status);

        eintrag.Children.Add(ErstelleText("Beschreibung", mono: false));
        eintrag.Children.Add(ErstelleText("Ziel", mono: true));

        var details = ErstelleText("Details", mono: true);
        // Hides the line whenever HatDetails is false.
        details.Bind(IsVisibleProperty, new Binding("HatDetails"));
        eintrag.Children.Add(details);

        var hinweis = ErstelleText("Hinweis", mono: false);
        hinweis.TextWrapping = TextWrapping.Wrap;
        hinweis.Bind(IsVisibleProperty, new Binding("HatHinweis"));
        // Together with wrapping, this caps a long hint at two lines.
        hinweis.MaxLines = 2;
        eintrag.Children.Add(hinweis);

        eintrag.Children.Add(ErstelleText("Quelle", mono: false));

        return eintrag;
    }

    private static TextBlock ErstelleText(string bindungsPfad, bool mono)
    {
        var text = new TextBlock();
        // Every line gets "klein", and fixed-width fields also get "mono", so styling comes from
        // the window's class selectors.
        text.Classes.Add("klein");
        if (mono)
        {
            text.Classes.Add("mono");
        }
        text.Bind(TextBlock.TextProperty, new Binding(bindungsPfad));
        return text;
    }
}
