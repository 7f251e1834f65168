/*
 * Builds a small details layout in code: a vertical stack holding a three-column header row of
 * bound text fields, then two full-width bound text lines. One helper creates every text, setting
 * its grid column, its style classes and a binding to a named data property.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;

namespace Funkbruecke.App.Views;

public partial class BetriebsDetailsFenster : Window
{
    private partial class XamlClosure_2
    {
        public static object Build_3(IServiceProvider serviceProvider)
        {
            var stackPanel = new StackPanel { Spacing = 3d };

            var kopfZeile = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("90,90,*"),
                ColumnSpacing = 8d
            };
            stackPanel.Children.Add(kopfZeile);

            kopfZeile.Children.Add(ErzeugeText("Zeit", 0, true));
            kopfZeile.Children.Add(ErzeugeText("Kennung", 1, true));
            kopfZeile.Children.Add(ErzeugeText("Beschreibung", 2, false));

            stackPanel.Children.Add(ErzeugeText("Hinweis", null, false));
            stackPanel.Children.Add(ErzeugeText("Rohdaten", null, true));

            return stackPanel;
        }

        private static TextBlock ErzeugeText(string pfad, int? spalte, bool mono)
        {
            var textBlock = new TextBlock();
            // Column 0 is already the grid default, so it is skipped, and a null column leaves
            // placement unset for texts added directly to the stack.
            if (spalte.HasValue && spalte.Value != 0)
            {
                Grid.SetColumn(textBlock, spalte.Value);
            }

            textBlock.Classes.Add("klein");
            if (mono)
            {
                textBlock.Classes.Add("mono");
            }

            textBlock.Bind(TextBlock.TextProperty, new Binding(pfad));
            return textBlock;
        }
    }
}
