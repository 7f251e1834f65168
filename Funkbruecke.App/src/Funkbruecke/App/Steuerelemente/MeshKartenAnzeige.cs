/*
 * Draws an Avalonia map of mesh stations and the links between them, placing latitude and
 * longitude linearly inside the control's bounds. Render and the pointer hit test each take a
 * fresh array of Stationen and Verbindungen and build a KartenProjektor from it, so a hit lands
 * where the item was drawn as long as the data and size stay the same. Pointer moves fill the
 * hover fields and HoverInfo, then request a repaint. A press while a station is hovered writes
 * its Rufzeichen into AusgewaehltesRufzeichen, whose change handler repaints the control to
 * highlight it. Painting goes in this order: background, map area, grid, links, stations, hint,
 * legend, and the popup on top.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using System.Globalization;

namespace Funkbruecke.App.Steuerelemente;

public sealed class MeshKartenAnzeige : Control
{
    /// <summary>
    /// Each Render and each pointer move enumerates this sequence once with ToArray, so a lazy
    /// sequence is evaluated again every time.
    /// </summary>
    public static readonly StyledProperty<IEnumerable<Funkbruecke.Core.Kern.MeshKartenStation>?> StationenProperty =
        AvaloniaProperty.Register<MeshKartenAnzeige, IEnumerable<Funkbruecke.Core.Kern.MeshKartenStation>?>(nameof(Stationen));

    public static readonly StyledProperty<IEnumerable<Funkbruecke.Core.Kern.MeshKartenVerbindung>?> VerbindungenProperty =
        AvaloniaProperty.Register<MeshKartenAnzeige, IEnumerable<Funkbruecke.Core.Kern.MeshKartenVerbindung>?>(nameof(Verbindungen));

    /// <summary>
    /// Holds the PopupText of whatever is under the pointer. It is written with SetCurrentValue,
    /// which changes the value without removing a binding on it.
    /// </summary>
    public static readonly StyledProperty<string> HoverInfoProperty =
        AvaloniaProperty.Register<MeshKartenAnzeige, string>(nameof(HoverInfo), "Maus über eine Station bewegen.");

    /// <summary>
    /// Set by clicking a station and compared with each station's Rufzeichen ignoring case, so a
    /// difference in letter case still highlights the station.
    /// </summary>
    public static readonly StyledProperty<string> AusgewaehltesRufzeichenProperty =
        AvaloniaProperty.Register<MeshKartenAnzeige, string>(nameof(AusgewaehltesRufzeichen), string.Empty);

    /// <summary>
    /// These brushes, pens and typefaces are static, so every instance of the control shares them
    /// and they are created only once.
    /// </summary>
    private static readonly IBrush HintergrundPinsel = new SolidColorBrush(Color.Parse("#0B1114"));
    private static readonly IBrush KartenFlaechePinsel = new SolidColorBrush(Color.Parse("#13201D"));
    private static readonly Pen RasterPen = new(new SolidColorBrush(Color.FromArgb(80, 200, 220, 210)), 1);
    private static readonly Pen GrenzPen = new(new SolidColorBrush(Color.FromArgb(120, 255, 255, 255)), 1);
    private static readonly IBrush TextPinsel = new SolidColorBrush(Color.Parse("#EAF2ED"));
    private static readonly IBrush SekundaerTextPinsel = new SolidColorBrush(Color.Parse("#AEBBB4"));
    private static readonly IBrush EigeneStationPinsel = new SolidColorBrush(Color.Parse("#F5B64A"));
    private static readonly IBrush StationPinsel = new SolidColorBrush(Color.Parse("#4DD0A8"));
    private static readonly IBrush AlteStationPinsel = new SolidColorBrush(Color.FromArgb(210, 130, 150, 145));
    private static readonly IBrush GebietPinsel = new SolidColorBrush(Color.FromArgb(42, 77, 208, 168));
    private static readonly Pen GebietPen = new(new SolidColorBrush(Color.FromArgb(170, 77, 208, 168)), 1);
    private static readonly IBrush PopupPinsel = new SolidColorBrush(Color.FromArgb(236, 24, 31, 30));
    private static readonly Pen PopupPen = new(new SolidColorBrush(Color.FromArgb(220, 77, 208, 168)), 1);
    private static readonly Typeface Schrift = new("Inter");
    private static readonly Typeface MonoSchrift = new("Cascadia Mono");

    /// <summary>
    /// After AktualisiereHover, at most one of _hoverStation and _hoverVerbindung is non-null.
    /// _hoverPosition is the pointer position used to place the popup.
    /// </summary>
    private Funkbruecke.Core.Kern.MeshKartenStation? _hoverStation;
    private Funkbruecke.Core.Kern.MeshKartenVerbindung? _hoverVerbindung;
    private Point _hoverPosition;

    /// <summary>
    /// A change to any of these three properties triggers a repaint. HoverInfo is not listed
    /// because the hover code calls InvalidateVisual itself.
    /// </summary>
    static MeshKartenAnzeige()
    {
        StationenProperty.Changed.AddClassHandler<MeshKartenAnzeige>((anzeige, _) => anzeige.InvalidateVisual());
        VerbindungenProperty.Changed.AddClassHandler<MeshKartenAnzeige>((anzeige, _) => anzeige.InvalidateVisual());
        AusgewaehltesRufzeichenProperty.Changed.AddClassHandler<MeshKartenAnzeige>((anzeige, _) => anzeige.InvalidateVisual());
    }

    public MeshKartenAnzeige()
    {
        // Clips labels and the popup to the control, because text drawn near the edges can run
        // past the bounds.
        ClipToBounds = true;
        PointerMoved += (_, args) => AktualisiereHover(args.GetPosition(this));
        PointerExited += (_, _) =>
        {
            _hoverStation = null;
            _hoverVerbindung = null;
            SetCurrentValue(HoverInfoProperty, "Maus über eine Station oder Verbindung bewegen.");
            InvalidateVisual();
        };
        // Only a hovered station changes the selection. A press on a link or on empty map leaves
        // AusgewaehltesRufzeichen as it is.
        PointerPressed += (_, _) =>
        {
            if (_hoverStation is not null)
            {
                SetCurrentValue(AusgewaehltesRufzeichenProperty, _hoverStation.Rufzeichen);
            }
        };
    }

    public IEnumerable<Funkbruecke.Core.Kern.MeshKartenStation>? Stationen
    {
        get => GetValue(StationenProperty);
        set => SetValue(StationenProperty, value);
    }

    public IEnumerable<Funkbruecke.Core.Kern.MeshKartenVerbindung>? Verbindungen
    {
        get => GetValue(VerbindungenProperty);
        set => SetValue(VerbindungenProperty, value);
    }

    public string HoverInfo
    {
        get => GetValue(HoverInfoProperty);
        set => SetValue(HoverInfoProperty, value);
    }

    public string AusgewaehltesRufzeichen
    {
        get => GetValue(AusgewaehltesRufzeichenProperty);
        set => SetValue(AusgewaehltesRufzeichenProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        var groesse = Bounds.Size;
        // The background is filled before the size check, so even a tiny control is painted.
        context.FillRectangle(HintergrundPinsel, new Rect(groesse));

        // At under 10 px in either direction only the background is drawn.
        if (groesse.Width < 10 || groesse.Height < 10)
        {
            return;
        }

        var stationen = Stationen?.ToArray() ?? [];
        var verbindungen = Verbindungen?.ToArray() ?? [];
        // The projector is rebuilt from the current stations on every paint, so the view rescales
        // whenever stations are added or moved.
        var projektor = ErmittleProjektor(stationen, groesse);

        context.FillRectangle(KartenFlaechePinsel, new Rect(8, 8, groesse.Width - 16, groesse.Height - 16), 6);
        ZeichneRaster(context, groesse);
        // Links are drawn before stations so that station dots and labels sit on top of the lines.
        ZeichneVerbindungen(context, verbindungen, stationen, projektor);
        ZeichneStationen(context, stationen, projektor);

        if (!stationen.Any(static station => station.BreiteGrad.HasValue && station.LaengeGrad.HasValue))
        {
            ZeichneText(context, "Noch keine Station mit gültigem Locator.", new Point(22, 22), 15, TextPinsel);
        }

        ZeichneLegende(context, groesse);
        // The popup is painted last so that it covers stations, links and the legend.
        ZeichneHoverPopup(context, groesse);
    }

    /// <summary>
    /// Rebuilds the same arrays and projector as Render. The hit test therefore uses the same
    /// screen positions that were drawn.
    /// </summary>
    private void AktualisiereHover(Point punkt)
    {
        var groesse = Bounds.Size;
        var stationen = Stationen?.ToArray() ?? [];
        var verbindungen = Verbindungen?.ToArray() ?? [];
        var projektor = ErmittleProjektor(stationen, groesse);

        _hoverPosition = punkt;
        _hoverStation = FindeStation(stationen, projektor, punkt);
        // A station takes priority over a link: links are only tested when no station lies within
        // 18 px.
        _hoverVerbindung = _hoverStation is null
            ? FindeVerbindung(verbindungen, stationen, projektor, punkt)
            : null;

        var popupText = _hoverStation?.PopupText
                        ?? _hoverVerbindung?.PopupText
                        ?? "Maus über eine Station oder Verbindung bewegen.";

        SetCurrentValue(HoverInfoProperty, popupText);
        InvalidateVisual();
    }

    /// <summary>
    /// Returns the station nearest to the point within 18 px, or null. For example, if station A is
    /// 10 px away and B is 15 px away, A wins. Because OrderBy is stable, equal distances keep the
    /// input order.
    /// </summary>
    private static Funkbruecke.Core.Kern.MeshKartenStation? FindeStation(
        IReadOnlyList<Funkbruecke.Core.Kern.MeshKartenStation> stationen,
        KartenProjektor projektor,
        Point punkt)
    {
        return stationen
            .Where(station => station.BreiteGrad.HasValue && station.LaengeGrad.HasValue)
            .Select(station =>
            {
                var position = projektor.Projiziere(station.BreiteGrad!.Value, station.LaengeGrad!.Value);
                return (Station: station, Abstand: Abstand(position, punkt));
            })
            .Where(eintrag => eintrag.Abstand <= 18)
            .OrderBy(eintrag => eintrag.Abstand)
            .Select(eintrag => eintrag.Station)
            .FirstOrDefault();
    }

    private static Funkbruecke.Core.Kern.MeshKartenVerbindung? FindeVerbindung(
        IReadOnlyList<Funkbruecke.Core.Kern.MeshKartenVerbindung> verbindungen,
        IReadOnlyList<Funkbruecke.Core.Kern.MeshKartenStation> stationen,
        KartenProjektor projektor,
        Point punkt)
    {
        // Rufzeichen must be unique ignoring case, because ToDictionary throws on a duplicate key.
        var stationenNachRufzeichen = stationen.ToDictionary(station => station.Rufzeichen, StringComparer.OrdinalIgnoreCase);

        return verbindungen
            .Select(verbindung =>
            {
                if (!stationenNachRufzeichen.TryGetValue(verbindung.VonRufzeichen, out var von) ||
                    !stationenNachRufzeichen.TryGetValue(verbindung.NachRufzeichen, out var nach) ||
                    von.BreiteGrad is null || von.LaengeGrad is null ||
                    nach.BreiteGrad is null || nach.LaengeGrad is null)
                {
                    // A link with an unknown endpoint or missing coordinates gets double.MaxValue,
                    // so the 9 px filter below drops it.
                    return (Verbindung: verbindung, Abstand: double.MaxValue);
                }

                var vonPunkt = projektor.Projiziere(von.BreiteGrad.Value, von.LaengeGrad.Value);
                var nachPunkt = projektor.Projiziere(nach.BreiteGrad.Value, nach.LaengeGrad.Value);
                return (Verbindung: verbindung, Abstand: AbstandZuLinie(vonPunkt, nachPunkt, punkt));
            })
            .Where(eintrag => eintrag.Abstand <= 9)
            .OrderBy(eintrag => eintrag.Abstand)
            .Select(eintrag => eintrag.Verbindung)
            .FirstOrDefault();
    }

    /// <summary>
    /// Draws five lines in each direction, which split the inner area into six equal bands. For
    /// example, at width 616 the inner width is 600, giving x = 108, 208, …, 508.
    /// </summary>
    private void ZeichneRaster(DrawingContext context, Size groesse)
    {
        const double rand = 8;
        for (var linie = 1; linie < 6; linie++)
        {
            var x = rand + (groesse.Width - rand * 2) * linie / 6d;
            var y = rand + (groesse.Height - rand * 2) * linie / 6d;
            context.DrawLine(RasterPen, new Point(x, rand), new Point(x, groesse.Height - rand));
            context.DrawLine(RasterPen, new Point(rand, y), new Point(groesse.Width - rand, y));
        }

        // The border matches the map area filled in Render: an 8 px inset with a corner radius of
        // 6.
        context.DrawRectangle(null, GrenzPen, new Rect(rand, rand, groesse.Width - rand * 2, groesse.Height - rand * 2), 6, 0, new BoxShadows());
    }

    private void ZeichneVerbindungen(
        DrawingContext context,
        IReadOnlyList<Funkbruecke.Core.Kern.MeshKartenVerbindung> verbindungen,
        IReadOnlyList<Funkbruecke.Core.Kern.MeshKartenStation> stationen,
        KartenProjektor projektor)
    {
        // Links whose endpoints can't be resolved, or that lack coordinates, are skipped without
        // drawing anything.
        var stationenNachRufzeichen = stationen.ToDictionary(station => station.Rufzeichen, StringComparer.OrdinalIgnoreCase);

        foreach (var verbindung in verbindungen)
        {
            if (!stationenNachRufzeichen.TryGetValue(verbindung.VonRufzeichen, out var von) ||
                !stationenNachRufzeichen.TryGetValue(verbindung.NachRufzeichen, out var nach) ||
                von.BreiteGrad is null || von.LaengeGrad is null ||
                nach.BreiteGrad is null || nach.LaengeGrad is null)
            {
                continue;
            }

            var vonPunkt = projektor.Projiziere(von.BreiteGrad.Value, von.LaengeGrad.Value);
            var nachPunkt = projektor.Projiziere(nach.BreiteGrad.Value, nach.LaengeGrad.Value);
            // Line thickness grows with quality: 1.2 + Q/35, clamped to 1.4–4.2. For example, Q =
            // 0 gives 1.4, Q = 70 gives 3.2 and Q = 100 gives about 4.06.
            var pen = new Pen(
                new SolidColorBrush(ModusFarbe(verbindung.Modus, verbindung.Aktuell)),
                Math.Clamp(1.2 + verbindung.QualitaetProzent / 35.0, 1.4, 4.2));

            // The best route replaces the mode colour with a fully opaque colour, which ignores
            // Aktuell, and is drawn 1 px thicker.
            if (verbindung.IstBesteRoute)
            {
                pen = new Pen(new SolidColorBrush(Color.Parse("#F5B64A")), pen.Thickness + 1.0);
            }

            context.DrawLine(pen, vonPunkt, nachPunkt);
            // The Modus label sits 5 px right of and 16 px above the midpoint of the line.
            var mitte = new Point((vonPunkt.X + nachPunkt.X) / 2, (vonPunkt.Y + nachPunkt.Y) / 2);
            ZeichneText(context, verbindung.Modus, mitte + new Point(5, -16), 10, SekundaerTextPinsel, MonoSchrift);
        }
    }

    private void ZeichneStationen(
        DrawingContext context,
        IReadOnlyList<Funkbruecke.Core.Kern.MeshKartenStation> stationen,
        KartenProjektor projektor)
    {
        foreach (var station in stationen.Where(static station => station.BreiteGrad.HasValue && station.LaengeGrad.HasValue))
        {
            var punkt = projektor.Projiziere(station.BreiteGrad!.Value, station.LaengeGrad!.Value);

            // A station with a Locator length of 6 also gets a rectangle spanning
            // BreitenSpanneGrad by LaengenSpanneGrad, centred on its point. Other lengths show
            // only the dot.
            if (station.LocatorLaenge == 6)
            {
                var oben = projektor.Projiziere(
                    station.BreiteGrad.Value + station.BreitenSpanneGrad / 2,
                    station.LaengeGrad.Value - station.LaengenSpanneGrad / 2);
                var unten = projektor.Projiziere(
                    station.BreiteGrad.Value - station.BreitenSpanneGrad / 2,
                    station.LaengeGrad.Value + station.LaengenSpanneGrad / 2);
                // Normalize gives the rectangle a positive width and height whatever the signs of
                // the spans, or if clamping in Projiziere moved the corners.
                var rechteck = new Rect(oben, unten).Normalize();
                context.DrawRectangle(GebietPinsel, GebietPen, rechteck, 3);
            }

            var ausgewaehlt = station.Rufzeichen.Equals(AusgewaehltesRufzeichen, StringComparison.OrdinalIgnoreCase);
            // Colour priority: an own station first, then Aktuell, then the dimmed brush for old
            // stations.
            var pinsel = station.EigeneStation
                ? EigeneStationPinsel
                : station.Aktuell ? StationPinsel : AlteStationPinsel;
            // The dot radius is 8.5 when selected, 7.5 for an own station and 6 otherwise. Only
            // the selected dot gets an outline.
            var punktGroesse = ausgewaehlt ? 8.5 : station.EigeneStation ? 7.5 : 6;
            context.DrawEllipse(
                pinsel,
                ausgewaehlt ? new Pen(TextPinsel, 2) : null,
                punkt,
                punktGroesse,
                punktGroesse);

            ZeichneText(context, station.Rufzeichen, punkt + new Point(9, -18), 11, TextPinsel, MonoSchrift);
            if (!string.IsNullOrWhiteSpace(station.Locator))
            {
                ZeichneText(context, station.Locator, punkt + new Point(9, -4), 10, SekundaerTextPinsel, MonoSchrift);
            }
        }
    }

    private void ZeichneLegende(DrawingContext context, Size groesse)
    {
        const double x = 18;
        // The legend sits 74 px above the bottom edge, but never higher than y = 18 on short
        // controls.
        var y = Math.Max(18, groesse.Height - 74);
        ZeichneText(context, "Farbe: Modus · Linienstärke: Qualität · 6-stellig: Gebiet · 8/10-stellig: Punkt", new Point(x, y), 11, SekundaerTextPinsel);
        ZeichneText(context, "Klick auf Station: Ziel auswählen", new Point(x, y + 18), 11, SekundaerTextPinsel);
    }

    private void ZeichneHoverPopup(DrawingContext context, Size groesse)
    {
        var text = _hoverStation?.PopupText ?? _hoverVerbindung?.PopupText;
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // Only the first ten lines of the popup text are shown.
        var zeilen = text.Split('\n').Take(10).ToArray();
        // Width is estimated at 7.3 px per character of the longest line plus 22, clamped to
        // 210–420. For example, a 30-character line gives 241.
        var breite = Math.Min(420, Math.Max(210, zeilen.Max(static zeile => zeile.Length) * 7.3 + 22));
        // Each line takes 17 px, plus 18 px of padding.
        var hoehe = zeilen.Length * 17 + 18;
        // The popup is placed 18 px right of and below the pointer and kept 12 px inside the
        // control. The Math.Max(12, …) keeps the clamp range valid when the control is smaller
        // than the popup, since Math.Clamp throws if min exceeds max.
        var x = Math.Clamp(_hoverPosition.X + 18, 12, Math.Max(12, groesse.Width - breite - 12));
        var y = Math.Clamp(_hoverPosition.Y + 18, 12, Math.Max(12, groesse.Height - hoehe - 12));
        var rechteck = new Rect(x, y, breite, hoehe);

        context.DrawRectangle(PopupPinsel, PopupPen, rechteck, 6, 0, new BoxShadows());

        for (var i = 0; i < zeilen.Length; i++)
        {
            // The first line is the heading: monospace at size 12 in the main text colour. The
            // other lines use the regular font at size 11.
            ZeichneText(context, zeilen[i], new Point(x + 11, y + 9 + i * 17), i == 0 ? 12 : 11, i == 0 ? TextPinsel : SekundaerTextPinsel, i == 0 ? MonoSchrift : Schrift);
        }
    }

    /// <summary>
    /// Builds the latitude and longitude box that holds every placed station, including half of
    /// each station's span. With no placed stations it falls back to a fixed box. Each axis gets a
    /// margin of 22 % of its extent, but at least 0.12°. For example, a single station at 50/10
    /// with zero spans gives latitude 49.88–50.12 and longitude 9.88–10.12.
    /// </summary>
    private static KartenProjektor ErmittleProjektor(IReadOnlyList<Funkbruecke.Core.Kern.MeshKartenStation> stationen, Size groesse)
    {
        var positionen = stationen
            .Where(static station => station.BreiteGrad.HasValue && station.LaengeGrad.HasValue)
            .ToArray();

        if (positionen.Length == 0)
        {
            return new KartenProjektor(45, 56, 2, 16, groesse);
        }

        var minBreite = positionen.Min(static station => station.BreiteGrad!.Value - station.BreitenSpanneGrad / 2);
        var maxBreite = positionen.Max(static station => station.BreiteGrad!.Value + station.BreitenSpanneGrad / 2);
        var minLaenge = positionen.Min(static station => station.LaengeGrad!.Value - station.LaengenSpanneGrad / 2);
        var maxLaenge = positionen.Max(static station => station.LaengeGrad!.Value + station.LaengenSpanneGrad / 2);
        var breiteSpanne = Math.Max(0.35, maxBreite - minBreite);
        var laengeSpanne = Math.Max(0.35, maxLaenge - minLaenge);
        var randBreite = Math.Max(0.12, breiteSpanne * 0.22);
        var randLaenge = Math.Max(0.12, laengeSpanne * 0.22);

        return new KartenProjektor(minBreite - randBreite, maxBreite + randBreite, minLaenge - randLaenge, maxLaenge + randLaenge, groesse);
    }

    /// <summary>
    /// Text is always formatted with the de-DE culture, and the font defaults to Schrift.
    /// </summary>
    private static void ZeichneText(DrawingContext context, string text, Point punkt, double groesse, IBrush pinsel, Typeface? schrift = null)
    {
        context.DrawText(new FormattedText(text, CultureInfo.GetCultureInfo("de-DE"), FlowDirection.LeftToRight, schrift ?? Schrift, groesse, pinsel), punkt);
    }

    /// <summary>
    /// The first matching substring decides the colour, so the order matters. "OFDM" is tested
    /// first, then "32"/"64", then "16", "8" and "4". For example, "QAM64" takes the 64 branch even
    /// though it also contains "4". A link that isn't Aktuell keeps its colour but drops to alpha
    /// 130.
    /// </summary>
    private static Color ModusFarbe(string modus, bool aktuell)
    {
        var farbe = modus switch
        {
            var wert when wert.Contains("OFDM", StringComparison.OrdinalIgnoreCase) => Color.Parse("#C78CFF"),
            var wert when wert.Contains("32", StringComparison.OrdinalIgnoreCase) || wert.Contains("64", StringComparison.OrdinalIgnoreCase) => Color.Parse("#5AA9FF"),
            var wert when wert.Contains("16", StringComparison.OrdinalIgnoreCase) => Color.Parse("#4DD0A8"),
            var wert when wert.Contains("8", StringComparison.OrdinalIgnoreCase) => Color.Parse("#75D46A"),
            var wert when wert.Contains("4", StringComparison.OrdinalIgnoreCase) => Color.Parse("#F5B64A"),
            _ => Color.Parse("#D7E1DC")
        };

        return aktuell ? farbe : Color.FromArgb(130, farbe.R, farbe.G, farbe.B);
    }

    private static double Abstand(Point a, Point b)
    {
        var dx = a.X - b.X;
        var dy = a.Y - b.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Gives the distance from the point to segment a–b by projecting the point onto the line and
    /// clamping t to 0–1, so points beyond an end are measured to that end. For example, a = (0,0),
    /// b = (10,0) and p = (15,3) give t = 1.5, clamped to 1, so the distance is √34 ≈ 5.83. A
    /// segment shorter than 0.001 px is treated as a single point.
    /// </summary>
    private static double AbstandZuLinie(Point a, Point b, Point punkt)
    {
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        if (Math.Abs(dx) < 0.001 && Math.Abs(dy) < 0.001)
        {
            return Abstand(a, punkt);
        }

        var t = Math.Clamp(((punkt.X - a.X) * dx + (punkt.Y - a.Y) * dy) / (dx * dx + dy * dy), 0, 1);
        var projektion = new Point(a.X + t * dx, a.Y + t * dy);
        return Abstand(projektion, punkt);
    }

    /// <summary>
    /// Maps the box linearly onto the control with a 34 px margin, scaling latitude and longitude
    /// separately, so the aspect ratio is not kept. Y is inverted so that larger latitudes appear
    /// higher. For example, with longitude 2–16 and width 634, the inner width is 566, so longitude
    /// 9 maps to 34 + 7/14·566 = 317.
    /// </summary>
    private readonly record struct KartenProjektor(double MinBreite, double MaxBreite, double MinLaenge, double MaxLaenge, Size Groesse)
    {
        public Point Projiziere(double breite, double laenge)
        {
            const double rand = 34;
            var innenBreite = Math.Max(1, Groesse.Width - rand * 2);
            var innenLaenge = Math.Max(1, Groesse.Height - rand * 2);
            // The Math.Max guards prevent division by zero when the box has no extent, and keep
            // the inner area at least 1 px wide.
            var x = rand + (laenge - MinLaenge) / Math.Max(0.000001, MaxLaenge - MinLaenge) * innenBreite;
            var y = rand + (MaxBreite - breite) / Math.Max(0.000001, MaxBreite - MinBreite) * innenLaenge;

            // Points outside the box, such as the corners of an area rectangle, are clamped to
            // stay 12 px inside the control.
            return new Point(Math.Clamp(x, 12, Math.Max(12, Groesse.Width - 12)), Math.Clamp(y, 12, Math.Max(12, Groesse.Height - 12)));
        }
    }
}
