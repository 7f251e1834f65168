/*
 * Shows the automation queue service's entries in two lists and sends the operator's actions back
 * to that service. Each time the window opens and each time the service reports a change, the
 * window reads both lists from the service again and copies them into the bound collections and
 * labels. Ready entries become selectable Wpis rows, which the bulk buttons select, delete or
 * execute. Pending entries become OczekującyWiersz records, which are confirmed or deleted one at
 * a time through the button's Tag. The window never changes the bound collections directly; it
 * calls the service and waits for the change event.
 */
#pragma warning disable AVLN3000

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.App.Sprache;
using Funkbruecke.Core.Domain;
using Funkbruecke.Infrastructure;

namespace Funkbruecke.App.Views;

/// <summary>
/// Egzekwator automatyki — dwie sekcje: „Gotowe do wykonania" (pole wyboru
/// i przyciski masowe) oraz „Czeka na potwierdzenie".
/// </summary>
public partial class AutomatikFenster : Window
{
    /// <summary>Wiersz listy oczekujących.</summary>
    public readonly record struct OczekującyWiersz(
        WykonanieAutomatyki Wpis,
        string WpisIdS,
        string TypS,
        string WejscieS,
        string AlgorytmS,
        string AlarmS,
        bool MaRdlo,
        string RdloJson);

    /// <summary>Wiersz tabeli „Do wykonania" — zaznaczenie jest jawne (nie
    /// w modelu domeny), by operacje masowe miały czyste źródło prawdy.</summary>
    public sealed class Wpis : ObservableObject
    {
        /// <summary>
        /// WpisIdS is the display form ("#42" for Id 42), while WpisId holds the raw number passed
        /// to the service.
        /// </summary>
        public string WpisIdS { get; init; } = "";
        public long WpisId { get; init; }

        /// <summary>Surowy typ zdarzenia.</summary>
        public string TypZdarzenia { get; init; } = "";

        public string TypS { get; init; } = "";
        public string WejscieS { get; init; } = "";
        public string AlgorytmS { get; init; } = "";
        public string AlarmS { get; init; } = "";

        /// <summary>
        /// Rows are rebuilt with this set to false on every refresh, so any queue change clears the
        /// operator's selection.
        /// </summary>
        private bool _zaznaczony;

        /// <summary>Czy wiersz jest zaznaczony do wysłania.</summary>
        public bool Zaznaczony
        {
            get => _zaznaczony;
            set => SetProperty(ref _zaznaczony, value);
        }
    }

    /// <summary>Kafelek wpisu: identyfikator, typ, wejście i algorytm w jednym
    /// wierszu, alarm pod spodem.</summary>
    public static FuncDataTemplate<object> KafelekWpisu { get; } = new((_, _) =>
    {
        // The bindings resolve against the item's DataContext by property name. Both Wpis and
        // OczekującyWiersz expose WpisIdS, TypS, WejscieS, AlgorytmS and AlarmS, so the same tile
        // works for either list.
        var naglowek = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("64,48,70,*"),
            ColumnSpacing = 8,
        };
        naglowek.Children.Add(TekstMono(nameof(Wpis.WpisIdS), 0));
        naglowek.Children.Add(TekstMono(nameof(Wpis.TypS), 1));
        // Row 0 holds three fixed mono columns of 64, 48 and 70 pixels, followed by the algorithm,
        // which takes the remaining width and wraps.
        naglowek.Children.Add(TekstMono(nameof(Wpis.WejscieS), 2));

        var algorytm = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
        };
        algorytm.Classes.Add("klein");
        algorytm.Bind(TextBlock.TextProperty, new Binding(nameof(Wpis.AlgorytmS)));
        Grid.SetColumn(algorytm, 3);
        naglowek.Children.Add(algorytm);

        var alarm = new TextBlock { TextWrapping = TextWrapping.Wrap };
        alarm.Classes.Add("klein");
        alarm.Bind(TextBlock.TextProperty, new Binding(nameof(Wpis.AlarmS)));
        // The header grid keeps the default row 0, so the alarm text spans the full width below
        // it.
        Grid.SetRow(alarm, 1);

        var uklad = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 4,
        };
        uklad.Children.Add(naglowek);
        uklad.Children.Add(alarm);

        var kafelek = new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            Padding = new Thickness(8),
            Child = uklad,
        };
        kafelek.Classes.Add("kachel");
        return kafelek;
    });

    /// <summary>
    /// Creates a small mono TextBlock bound to the given property path and placed in the given
    /// column.
    /// </summary>
    private static TextBlock TekstMono(string sciezka, int kolumna)
    {
        var tekst = new TextBlock();
        tekst.Classes.Add("klein");
        tekst.Classes.Add("mono");
        tekst.Bind(TextBlock.TextProperty, new Binding(sciezka));
        Grid.SetColumn(tekst, kolumna);
        return tekst;
    }

    public AutomatikFenster()
    {
        InitializeComponent();
    }

    // „Do wykonania" — lista jaką widzi operator; „Czeka na potwierdzenie" —
    // oddzielna, ponieważ zatwierdzenia obsługuje inna metoda serwisu
    // (Zatwierdz, nie Wykonaj).
    public ObservableCollection<Wpis> Kolejka { get; } = new();

    public ObservableCollection<OczekującyWiersz> Oczekujace { get; } = new();

    private string _licznikS = "";

    /// <summary>
    /// Summarises the selection state when the queue is refreshed.
    /// </summary>
    public string LicznikS
    {
        get => _licznikS;
        private set => SetProperty(ref _licznikS, value);
    }

    private string _licznikOczekujacychS = "";

    public string LicznikOczekujacychS
    {
        get => _licznikOczekujacychS;
        private set => SetProperty(ref _licznikOczekujacychS, value);
    }

    /// <summary>
    /// Hides the pending section when there is nothing to confirm.
    /// </summary>
    private bool _czyOczekujaceWidoczne;

    public bool CzyOczekujaceWidoczne
    {
        get => _czyOczekujaceWidoczne;
        private set => SetProperty(ref _czyOczekujaceWidoczne, value);
    }

    private bool _czyPustaKolejka;

    public bool CzyPustaKolejka
    {
        get => _czyPustaKolejka;
        private set => SetProperty(ref _czyPustaKolejka, value);
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // The refresh runs before the subscription, so the lists are filled when the window first
        // appears.
        Odswiez();
        AutomatykaKolejkaSerwis.Instancja.KolejkaZmieniona += OnKolejkaZmieniona;
    }

    protected override void OnClosed(EventArgs e)
    {
        // The service is a shared instance, so without this the closed window would keep its
        // handler registered and keep refreshing.
        AutomatykaKolejkaSerwis.Instancja.KolejkaZmieniona -= OnKolejkaZmieniona;
        base.OnClosed(e);
    }

    /// <summary>
    /// The event can be raised from any thread. Posting to the UI thread keeps every change to the
    /// bound collections and properties on the UI thread.
    /// </summary>
    private void OnKolejkaZmieniona() => Dispatcher.UIThread.Post(Odswiez);

    private void Odswiez()
    {
        var serwis = AutomatykaKolejkaSerwis.Instancja;
        // Both lists are fully materialised before either collection is touched.
        var wszystkie = serwis.PobierzListe().Select(WierszZezwolenia).ToList();
        var oczekujace = serwis.Oczekujace().Select(WierszOczekujacego).ToList();

        Synchronizuj(Kolejka, wszystkie);
        Synchronizuj(Oczekujace, oczekujace);

        // The derived labels are computed after synchronisation, so they match the collections
        // just written.
        CzyPustaKolejka = Kolejka.Count == 0;
        LicznikS = ListaWpisowTooltip.Podsum(Kolejka.Select(w => w.Zaznaczony));
        CzyOczekujaceWidoczne = Oczekujace.Count > 0;
        LicznikOczekujacychS = Strings.AutomatykaCzekaNaPotwierdzenieLabel(Oczekujace.Count);
    }

    /// <summary>
    /// Synchronizacja in-place kolekcji z listą wzorcową.
    /// </summary>
    private static void Synchronizuj<T>(ObservableCollection<T> cel, List<T> wzorzec)
    {
        // Surplus items are first trimmed from the end. Existing slots are then overwritten by
        // index and missing ones appended. For example, 5 shown against 3 new means 2 removals and
        // 3 replacements, while 2 shown against 4 new means 2 replacements and 2 additions.
        while (cel.Count > wzorzec.Count)
        {
            cel.RemoveAt(cel.Count - 1);
        }

        for (var i = 0; i < wzorzec.Count; i++)
        {
            if (i < cel.Count)
            {
                cel[i] = wzorzec[i];
            }
            else
            {
                cel.Add(wzorzec[i]);
            }
        }
    }

    /// <summary>
    /// Only the exact status event type is labelled as a status event; every other type gets the
    /// settings label.
    /// </summary>
    private static Wpis WierszZezwolenia(WykonanieAutomatyki w) => new()
    {
        WpisIdS = $"#{w.Id}",
        WpisId = w.Id,
        TypZdarzenia = w.TypZdarzenia,
        TypS = w.TypZdarzenia == Funkbruecke.App.Sprache.Strings.ZdarzenieStatusowe
            ? Strings.AutomatykaZdarzenieStatusowe
            : Strings.AutomatykaZdarzenieNastawki,
        WejscieS = ListaWpisowTooltip.KluczL10n(w.WejscieKlucz),
        AlgorytmS = ListaWpisowTooltip.AlgorytmL10n(w.Algorytm),
        AlarmS = ListaWpisowTooltip.Alarm(w.PoziomAlarmu),
        Zaznaczony = false,
    };

    /// <summary>
    /// Pending rows always use the moved-settings label. MaRdlo is true only when ZadanieRdlo
    /// contains non-whitespace text.
    /// </summary>
    private static OczekującyWiersz WierszOczekujacego(WykonanieAutomatyki w) => new(
        w,
        $"#{w.Id}",
        Funkbruecke.App.Sprache.Strings.ZdarzeniePosunietychNastawek,
        ListaWpisowTooltip.KluczL10n(w.WejscieKlucz),
        ListaWpisowTooltip.AlgorytmL10n(w.Algorytm),
        ListaWpisowTooltip.Alarm(w.PoziomAlarmu),
        !string.IsNullOrWhiteSpace(w.ZadanieRdlo),
        w.PayloadJson);

    /// <summary>
    /// Returns the selected ids in the order they appear in the list.
    /// </summary>
    private List<long> Zaznaczone() =>
        Kolejka.Where(w => w.Zaznaczony).Select(w => w.WpisId).ToList();

    private void OnZaznaczWszystkie(object? sender, RoutedEventArgs e)
    {
        foreach (var w in Kolejka)
        {
            w.Zaznaczony = true;
        }
    }

    private void OnOdznaczWszystkie(object? sender, RoutedEventArgs e)
    {
        foreach (var w in Kolejka)
        {
            w.Zaznaczony = false;
        }
    }

    private void OnUsunZaznaczone(object? sender, RoutedEventArgs e)
    {
        var ids = Zaznaczone();
        // Deleting with nothing selected does not reach the service.
        if (ids.Count == 0)
        {
            return;
        }

        AutomatykaKolejkaSerwis.Instancja.Usun(ids);
    }

    /// <summary>
    /// Turns off all four bulk buttons together, so no second bulk action can start while one is
    /// running.
    /// </summary>
    private void UstawBusy(bool busy)
    {
        WyslijZaznaczoneBtn.IsEnabled = !busy;
        ZaznaczWszystkieBtn.IsEnabled = !busy;
        OdznaczWszystkieBtn.IsEnabled = !busy;
        UsunZaznaczoneBtn.IsEnabled = !busy;
    }

    private async void OnWyslijZaznaczone(object? sender, RoutedEventArgs e)
    {
        var ids = Zaznaczone();
        if (ids.Count == 0)
        {
            return;
        }

        // The finally block turns the buttons back on even if WykonajAsync throws.
        UstawBusy(true);
        try
        {
            await AutomatykaKolejkaSerwis.Instancja.WykonajAsync(ids);
        }
        finally
        {
            UstawBusy(false);
        }
    }

    private async void OnZatwierdz(object? sender, RoutedEventArgs e)
    {
        // The handler does nothing unless the sender is a Button whose Tag is a long. This also
        // covers a Tag that is unset or boxed as a different numeric type.
        if (sender is not Button { Tag: long wpisId }) return;
        await AutomatykaKolejkaSerwis.Instancja.ZatwierdzAsync(wpisId);
    }

    private void OnUsunOczekujacy(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: long wpisId }) return;
        AutomatykaKolejkaSerwis.Instancja.Usun(new[] { wpisId });
    }

    /// <summary>
    /// Okno detali zadania RDŁO z surowym JSON-em wpisu.
    /// </summary>
    private void OnRdlo(object? sender, RoutedEventArgs e)
    {
        // Here the Tag must be the whole pending row, because the detail window needs the task
        // value, the raw JSON and the display id together.
        if (sender is not Button { Tag: OczekującyWiersz w }) return;
        new AutomatykaRdloOknoDetali(w.Wpis.ZadanieRdlo, w.RdloJson)
            { WpisId = w.WpisIdS }
            .Show(this);
    }
}
