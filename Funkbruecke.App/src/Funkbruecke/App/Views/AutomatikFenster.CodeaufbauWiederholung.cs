/*
 * Builds the automation window entirely in code, with no XAML. The constructor stores the two
 * services, builds the control tree, and then sets an AutomatikFensterModell made from those same
 * services as the DataContext. Text blocks, buttons and lists get their values through bindings to
 * property names given as strings, and these resolve against that model. Small static factory
 * methods set up each control's classes, bindings and grid cell, and the classes refer to the
 * styles that StileAnlegen adds. Each time the window is opened, it is handed to
 * DialogKonsum.Angewendet and the model is refreshed.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Funkbruecke.App.Services;
using Funkbruecke.App.ViewModels;

namespace Funkbruecke.App.Views;

public partial class AutomatikFenster : Window
{
    private readonly Fb2AutomatikAssistent assistent;
    private readonly Fb2Presse presse;

    /// <summary>
    /// Used only by the designer, this constructor creates new, separate instances of both services
    /// rather than receiving shared ones.
    /// </summary>
    [Obsolete("Nur für den Avalonia-Designer; das Programm nutzt den Dependency-Injection-Konstruktor.")]
    public AutomatikFenster() : this(new Fb2AutomatikAssistent(), new Fb2Presse()) { }

    public AutomatikFenster(Fb2AutomatikAssistent assistent, Fb2Presse presse)
    {
        this.assistent = assistent;
        this.presse = presse;
        InitializeComponent();
        var modell = new AutomatikFensterModell(assistent, presse);
        DataContext = modell;
        // The refresh waits for Opened, so the model is updated when the window is shown, not when
        // it is constructed.
        Opened += (_, _) =>
        {
            DialogKonsum.Angewendet(this);
            modell.Aktualisieren();
        };
    }

    private void Schliessen_Click(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e) => Close();

    /// <summary>
    /// The root grid has three rows: the header, the middle area that takes the remaining height,
    /// and the footer. In the middle grid, row 0 holds the status tiles and the Mesh panel. Row 1
    /// holds the live panel, which spans both columns. Row 2 holds the queue and the packet
    /// monitor, and only this row stretches. MaxHeight caps the Mesh list at 96 and the live list
    /// at 110 so the upper rows stay bounded. The five Mesh buttons share a UniformGrid, and the
    /// first four get a right margin of 6 to make gaps between them.
    /// </summary>
    private void InitializeComponent()
    {
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://Funkbruecke.App/Assets/funkbruecke.ico")));
        Title = "FunkBrücke Automatik";
        Width = 980;
        Height = 760;
        MinWidth = 820;
        MinHeight = 600;
        Background = Farbe("#111315");
        StileAnlegen();

        var wurzel = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Margin = new Thickness(16),
            RowSpacing = 12
        };

        var kopf = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 14
        };
        var titel = new StackPanel { Spacing = 2 };
        titel.Children.Add(Text("Automatik und Warteschlange", "h1"));
        titel.Children.Add(Text("RX, Kanalwache, Warteschlange, Sendemotor und Mesh-Live in einer kompakten Arbeitsansicht.", "klein"));
        kopf.Children.Add(titel);

        var knoepfe = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(knoepfe, 1);
        knoepfe.Children.Add(Befehlsknopf("RX", "RxCommand"));
        knoepfe.Children.Add(Befehlsknopf("Dauer-RX", "DauerRxCommand"));
        knoepfe.Children.Add(Befehlsknopf("Einreihen", "EinreihenCommand"));
        knoepfe.Children.Add(Befehlsknopf("Automatik prüfen", "AutomatikPruefenCommand"));
        var schliessen = new Button { Content = "Schließen" };
        schliessen.Classes.Add("primaer");
        schliessen.Click += Schliessen_Click;
        knoepfe.Children.Add(schliessen);
        kopf.Children.Add(knoepfe);
        wurzel.Children.Add(kopf);

        var mitte = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.1*,0.9*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            ColumnSpacing = 12,
            RowSpacing = 12
        };
        Grid.SetRow(mitte, 1);

        var kacheln = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            ColumnSpacing = 10,
            RowSpacing = 10
        };
        kacheln.Children.Add(Kachel("Automatikstatus", 0, 0,
            GebundenerText("AutomatikStatusText"),
            GebundenerText("AutomatikDetailText")));
        kacheln.Children.Add(Kachel("Nächste Aktion", 0, 1,
            GebundenerText("NaechsteAktionText"),
            GebundenerText("NaechsteAktionDetail")));
        kacheln.Children.Add(Kachel("RX und Kanalwache", 1, 0,
            GebundenerText("RxStatusText"),
            GebundenerText("KanalwacheText"),
            GebundenerText("RxDetailText")));
        kacheln.Children.Add(Kachel("FB2-Direkt", 1, 1,
            GebundenerText("DirektStatusText"),
            GebundenerText("DirektZielText", umbrechen: true),
            GebundenerText("DirektRouteText", umbrechen: true),
            GebundenerText("DirektFreigabeText", umbrechen: true),
            GebundenerText("DirektLastText"),
            GebundenerText("DirektBerichtText")));
        mitte.Children.Add(Tafel(kacheln, 0, 0));

        var mesh = new StackPanel { Spacing = 8 };
        mesh.Children.Add(Text("FB2-Mesh-Live", "h2"));
        mesh.Children.Add(GebundenerText("MeshStatusText"));
        mesh.Children.Add(GebundenerText("MeshModusText"));
        mesh.Children.Add(GebundenerText("MeshZielText"));
        mesh.Children.Add(GebundenerText("MeshRouteText"));
        mesh.Children.Add(GebundenerText("MeshHopText", mono: true));
        mesh.Children.Add(GebundenerText("MeshFreigabeText", umbrechen: true));
        mesh.Children.Add(GebundenerText("MeshBerichtText", mono: true));
        mesh.Children.Add(GebundenerText("MeshLastText", umbrechen: true));
        var meshListe = Liste("MeshModusentscheidungen",
            new FuncDataTemplate<Fb2MeshModusentscheidungZeile>((_, _) => MeshModusZeileErstellen()));
        meshListe.MaxHeight = 96;
        mesh.Children.Add(meshListe);
        var meshKnoepfe = new UniformGrid { Columns = 5, Rows = 1 };
        var route = Befehlsknopf("Route", "MeshRouteCommand");
        route.Margin = new Thickness(0, 0, 6, 0);
        meshKnoepfe.Children.Add(route);
        var freigabe = Befehlsknopf("Freigabe", "MeshFreigabeCommand");
        freigabe.Margin = new Thickness(0, 0, 6, 0);
        meshKnoepfe.Children.Add(freigabe);
        var sechsHop = Befehlsknopf("6-Hop", "MeshSechsHopCommand");
        sechsHop.Margin = new Thickness(0, 0, 6, 0);
        meshKnoepfe.Children.Add(sechsHop);
        var bericht = Befehlsknopf("Bericht", "MeshBerichtCommand");
        bericht.Margin = new Thickness(0, 0, 6, 0);
        meshKnoepfe.Children.Add(bericht);
        meshKnoepfe.Children.Add(Befehlsknopf("Last", "MeshLastCommand"));
        mesh.Children.Add(meshKnoepfe);
        mitte.Children.Add(Tafel(mesh, 0, 1));

        var live = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            ColumnSpacing = 12
        };
        var automatikFreigabe = new StackPanel { Spacing = 5 };
        automatikFreigabe.Children.Add(Text("Automatik-Freigabe", "h2"));
        automatikFreigabe.Children.Add(GebundenerText("FreigabeStatusText"));
        automatikFreigabe.Children.Add(GebundenerText("FreigabeDetailText", mono: true));
        live.Children.Add(automatikFreigabe);
        var zweiStationen = new StackPanel { Spacing = 5 };
        Grid.SetColumn(zweiStationen, 1);
        zweiStationen.Children.Add(Text("Zwei-Stationen-Live", "h2"));
        zweiStationen.Children.Add(GebundenerText("ZweiStationenStatusText"));
        zweiStationen.Children.Add(GebundenerText("ZweiStationenDetailText"));
        zweiStationen.Children.Add(GebundenerText("ZweiStationenProtokollText", mono: true));
        var liveListe = Liste("LiveEreignisse",
            new FuncDataTemplate<Fb2LiveEreignisZeile>((_, _) => LiveEreignisZeileErstellen()));
        liveListe.MaxHeight = 110;
        zweiStationen.Children.Add(liveListe);
        live.Children.Add(zweiStationen);
        var liveTafel = Tafel(live, 1, 0);
        Grid.SetColumnSpan(liveTafel, 2);
        mitte.Children.Add(liveTafel);

        mitte.Children.Add(Tafel(ListenBereich("Warteschlange", Liste("Warteschlange",
            new FuncDataTemplate<SendeAuftrag>((_, _) => SendeAuftragZeileErstellen()))), 2, 0));
        mitte.Children.Add(Tafel(ListenBereich("Paketmonitor", Liste("PaketMonitor",
            new FuncDataTemplate<PaketMonitorZeile>((_, _) => PaketMonitorZeileErstellen()))), 2, 1));
        wurzel.Children.Add(mitte);

        var fuss = Text("© 2026 Max Mustermann, kontakt@funkstation.example", "klein");
        Grid.SetRow(fuss, 2);
        fuss.HorizontalAlignment = HorizontalAlignment.Right;
        wurzel.Children.Add(fuss);

        Content = wurzel;
    }

    /// <summary>
    /// Each selector matches by control type and by class name. A class that a factory method adds
    /// but that has no entry here has no visual effect.
    /// </summary>
    private void StileAnlegen()
    {
        Styles.Add(new Style(x => x.OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Farbe("#F1F4F1")),
                new Setter(TextBlock.FontFamilyProperty, new FontFamily("Inter, Segoe UI, Arial")),
                new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("h1"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 22d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold)
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("h2"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 16d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold)
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("klein"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 12d),
                new Setter(TextBlock.ForegroundProperty, Farbe("#B8C4BD"))
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("mono"))
        {
            Setters =
            {
                new Setter(TextBlock.FontFamilyProperty, new FontFamily("Cascadia Mono, Consolas, monospace"))
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("panel"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Farbe("#202626")),
                new Setter(Border.BorderBrushProperty, Farbe("#42504B")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Border.PaddingProperty, new Thickness(12))
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("kachel"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Farbe("#2A3331")),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Border.PaddingProperty, new Thickness(10))
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>())
        {
            Setters =
            {
                new Setter(Button.BackgroundProperty, Farbe("#2A3331")),
                new Setter(Button.ForegroundProperty, Farbe("#F1F4F1")),
                new Setter(Button.CornerRadiusProperty, new CornerRadius(6)),
                new Setter(Button.PaddingProperty, new Thickness(12, 8, 12, 8)),
                new Setter(Button.FontWeightProperty, FontWeight.SemiBold)
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("primaer"))
        {
            Setters =
            {
                new Setter(Button.BackgroundProperty, Farbe("#4DD0A8")),
                new Setter(Button.ForegroundProperty, Farbe("#10211B"))
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>())
        {
            Setters =
            {
                new Setter(ListBox.BackgroundProperty, Farbe("#181817")),
                new Setter(ListBox.ForegroundProperty, Farbe("#F1F4F1")),
                new Setter(ListBox.BorderBrushProperty, Farbe("#34423E")),
                new Setter(ListBox.PaddingProperty, new Thickness(4))
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(ListBoxItem.BackgroundProperty, Farbe("#181817")),
                new Setter(ListBoxItem.ForegroundProperty, Farbe("#F1F4F1")),
                new Setter(ListBoxItem.PaddingProperty, new Thickness(6)),
                new Setter(ListBoxItem.MarginProperty, new Thickness(0, 2, 0, 2))
            }
        });
    }

    /// <summary>
    /// Color.Parse throws on a malformed string, so a wrong hex literal fails while the window is
    /// being built.
    /// </summary>
    private static IBrush Farbe(string hex) => new ImmutableSolidColorBrush(Color.Parse(hex));

    private static TextBlock Text(string text, string klasse)
    {
        var block = new TextBlock { Text = text };
        block.Classes.Add(klasse);
        return block;
    }

    /// <summary>
    /// Every bound text gets the "klein" class. If mono is true, the "mono" class switches it to a
    /// monospace font.
    /// </summary>
    private static TextBlock GebundenerText(string pfad, bool umbrechen = false, bool mono = false)
    {
        var block = new TextBlock();
        block.Classes.Add("klein");
        if (mono)
        {
            block.Classes.Add("mono");
        }
        // The base TextBlock style already wraps text. The effect of umbrechen is the local
        // MaxLines of 2, which caps long route or release texts at two lines. Texts without the
        // flag wrap with no line limit.
        if (umbrechen)
        {
            block.TextWrapping = TextWrapping.Wrap;
            block.MaxLines = 2;
        }
        // The path is a property name on the DataContext. If a name is misspelled, the binding
        // resolves to nothing and the text stays empty.
        block.Bind(TextBlock.TextProperty, new Binding(pfad));
        return block;
    }

    /// <summary>
    /// The Command is bound by name from the model, so the button's action and its enabled state
    /// come from that command.
    /// </summary>
    private static Button Befehlsknopf(string inhalt, string befehl)
    {
        var knopf = new Button { Content = inhalt };
        knopf.Bind(Button.CommandProperty, new Binding(befehl));
        return knopf;
    }

    /// <summary>
    /// Items come from the bound collection, and each item is rendered through the given template.
    /// </summary>
    private static ListBox Liste(string pfad, IDataTemplate vorlage)
    {
        var liste = new ListBox { ItemTemplate = vorlage };
        liste.Bind(ItemsControl.ItemsSourceProperty, new Binding(pfad));
        return liste;
    }

    /// <summary>
    /// The row and column place the tile in the 2×2 grid of tiles. The title goes first, followed
    /// by the given controls in order.
    /// </summary>
    private static Border Kachel(string titel, int zeile, int spalte, params Control[] inhalt)
    {
        var stapel = new StackPanel { Spacing = 5 };
        stapel.Children.Add(Text(titel, "h2"));
        stapel.Children.AddRange(inhalt);
        var kachel = new Border { Child = stapel };
        kachel.Classes.Add("kachel");
        Grid.SetRow(kachel, zeile);
        Grid.SetColumn(kachel, spalte);
        return kachel;
    }

    /// <summary>
    /// The row and column refer to the cells of the middle grid that receives this panel.
    /// </summary>
    private static Border Tafel(Control inhalt, int zeile, int spalte)
    {
        var tafel = new Border { Child = inhalt };
        tafel.Classes.Add("panel");
        Grid.SetRow(tafel, zeile);
        Grid.SetColumn(tafel, spalte);
        return tafel;
    }

    /// <summary>
    /// The list sits in the star row, so it fills the height the panel has left below the title.
    /// </summary>
    private static Grid ListenBereich(string titel, ListBox liste)
    {
        var bereich = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            RowSpacing = 8
        };
        bereich.Children.Add(Text(titel, "h2"));
        Grid.SetRow(liste, 1);
        bereich.Children.Add(liste);
        return bereich;
    }
}
