/*
 * Builds two Avalonia list-item templates in code, one for rules and one for log entries. Each
 * template stacks a grid row of small text fields above one or more wrapping text lines. The
 * helpers Feld and Umbruch create TextBlocks whose Text binds to a named property path. Those
 * paths resolve at runtime against whatever item the list supplies.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Funkbruecke.App.ViewModels;

namespace Funkbruecke.App.Views
{
    public partial class AutomatikFenster : Window
    {
        /// <summary>
        /// The item and namespace parameters are ignored, so each call creates a fresh, identical
        /// control tree. The columns are 54 and 80 pixels wide, and the title takes the remaining
        /// width.
        /// </summary>
        internal static IDataTemplate RegelVorlage { get; } = new FuncDataTemplate<object>((_, _) =>
        {
            var eintrag = new StackPanel { Spacing = 1 };

            var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("54,80,*"), ColumnSpacing = 6 };
            zeile.Children.Add(Feld("Status", 0, "klein"));
            zeile.Children.Add(Feld("Zeitpunkt", 1, "klein", "mono"));
            zeile.Children.Add(Feld("Titel", 2, "klein"));
            eintrag.Children.Add(zeile);

            // The trigger shows at most one wrapped line and the action at most two.
            eintrag.Children.Add(Umbruch("Ausloeser", 1));
            eintrag.Children.Add(Umbruch("Aktion", 2));
            return eintrag;
        });

        internal static IDataTemplate ProtokollVorlage { get; } = new FuncDataTemplate<object>((_, _) =>
        {
            var eintrag = new StackPanel { Spacing = 1 };

            var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("52,86,*"), ColumnSpacing = 6 };
            zeile.Children.Add(Feld("Zeit", 0, "klein", "mono"));
            zeile.Children.Add(Feld("Typ", 1, "klein"));
            zeile.Children.Add(Feld("Ziel", 2, "klein", "mono"));
            eintrag.Children.Add(zeile);

            // The log text is capped at two wrapped lines.
            eintrag.Children.Add(Umbruch("Text", 2));
            return eintrag;
        });

        private static TextBlock Feld(string pfad, int spalte, params string[] klassen)
        {
            var feld = new TextBlock();
            // Column 0 is the Grid default, so the column is only set for other columns.
            if (spalte != 0)
                Grid.SetColumn(feld, spalte);
            feld.Classes.AddRange(klassen);
            feld.Bind(TextBlock.TextProperty, new Binding(pfad));
            return feld;
        }

        private static TextBlock Umbruch(string pfad, int maxZeilen)
        {
            var feld = new TextBlock();
            feld.Classes.Add("klein");
            feld.TextWrapping = TextWrapping.Wrap;
            feld.Bind(TextBlock.TextProperty, new Binding(pfad));
            // MaxLines limits how many lines are shown after wrapping, not the bound text itself.
            feld.MaxLines = maxZeilen;
            return feld;
        }
    }
}
