/*
 * Tests MeshKartenFensterViewModel against a fixed map of four stations and four links built by
 * the Station, Verbindung and Daten helpers. It covers the view commands that choose which links
 * are drawn, the case-insensitive search and how it moves the selection, and the hand-over of a
 * chosen target through the callback given to the constructor. Daten(mitRoute) decides whether the
 * two links on the own station's path to the target are marked as best route and whether a route
 * is supplied at all.
 */
using Funkbruecke.App.ViewModels;
using Funkbruecke.Core.Kern;
using Xunit;

namespace Funkbruecke.Tests.App;

public class MeshKartenFensterViewModelTests
{
    /// <summary>
    /// Only callsign, name, locator and the own-station flag vary; the popup text is the callsign
    /// plus " Popup", so each station's text is distinct.
    /// </summary>
    private static MeshKartenStation Station(string rufzeichen, string name, string locator, bool eigene = false) =>
        new(rufzeichen, name, locator, "", "", "", "", "1.0", "", false, DateTimeOffset.UnixEpoch, true, eigene,
            null, null, 0, 0, 0, "", rufzeichen + " Popup");

    /// <summary>
    /// The last field is "von-&gt;nach", a label that is unique per link in this data.
    /// </summary>
    private static MeshKartenVerbindung Verbindung(string von, string nach, bool aktuell, bool besteRoute) =>
        new(von, nach, "2-FSK", 90, 200, 1, 90, 60, DateTimeOffset.UnixEpoch, aktuell, besteRoute, von + "->" + nach);

    /// <summary>
    /// Three of the four links are current. With mitRoute, the two links from the own station
    /// through the second station to the target are best route, and the route names those three
    /// stations. The target stays the last station either way, and "Karte." is the status text the
    /// view model's messages start with.
    /// </summary>
    private static MeshKartenDaten Daten(bool mitRoute = true) => new(
        [
            Station("JALDAVAN/P", "Eigene", "JO31AA", eigene: true),
            Station("DL1ABC", "Anna", "JO31NL"),
            Station("DB0NFB", "Notfunk Bake", "JO42AB"),
            Station("DK5XYZ", "Klaus", "JO30WX"),
        ],
        [
            Verbindung("JALDAVAN/P", "DL1ABC", aktuell: true, besteRoute: mitRoute),
            Verbindung("DL1ABC", "DB0NFB", aktuell: true, besteRoute: mitRoute),
            Verbindung("JALDAVAN/P", "DK5XYZ", aktuell: false, besteRoute: false),
            Verbindung("DK5XYZ", "DB0NFB", aktuell: true, besteRoute: false),
        ],
        mitRoute ? ["JALDAVAN/P", "DL1ABC", "DB0NFB"] : [],
        "DB0NFB",
        "Karte.");

    [Fact]
    public void Ansichtsbefehle_waehlen_die_sichtbaren_Linien()
    {
        // The callback is ignored here, because these tests only look at what the view shows.
        var vm = new MeshKartenFensterViewModel(Daten(), _ => { });

        vm.RouteZwischenAngezeigtenStationenAnzeigenCommand.Execute(null);
        Assert.Equal("Beste Route", vm.AnsichtsModus);
        // Only the two best-route links of Daten() are left, and the mode text counts them as "2
        // Linie(n)".
        Assert.Equal(2, vm.Verbindungen.Count);
        Assert.All(vm.Verbindungen, verbindung => Assert.True(verbindung.IstBesteRoute));
        Assert.Equal("Karte. Ansicht: Beste Route, 2 Linie(n).", vm.ModusAnzeige);

        vm.GesamteKarteAnzeigenCommand.Execute(null);
        // The whole map brings back all four links, including the stale one.
        Assert.Equal(4, vm.Verbindungen.Count);
        Assert.Equal("4 sichtbare Verbindung(en)", vm.LinienInfo);

        vm.NachbarnAusgewaehlterStationAnzeigenCommand.Execute(null);
        // Three lines remain, and the assertion below shows that the single non-current link is
        // not among them.
        Assert.Equal(3, vm.Verbindungen.Count);
        Assert.DoesNotContain(vm.Verbindungen, verbindung => !verbindung.Aktuell);
    }

    [Fact]
    public void Route_ohne_berechnete_Route_meldet_das_Ziel()
    {
        // Without a route, the best-route view draws nothing and names the target in its message
        // instead.
        var vm = new MeshKartenFensterViewModel(Daten(mitRoute: false), _ => { });

        vm.RouteZwischenAngezeigtenStationenAnzeigenCommand.Execute(null);

        Assert.Empty(vm.Verbindungen);
        Assert.Equal("Karte. Keine berechnete Route nach DB0NFB.", vm.ModusAnzeige);
    }

    [Fact]
    public void Suche_filtert_ohne_Gross_Kleinschreibung_und_verschiebt_die_Auswahl()
    {
        var vm = new MeshKartenFensterViewModel(Daten(), _ => { });

        // Leading and trailing spaces plus lower case still match the second station's locator;
        // the only hit becomes the selection, and "1/4" is hits over known stations.
        vm.Suche = " jo31nl ";
        Assert.Equal(["DL1ABC"], vm.GefilterteStationen.Select(station => station.Rufzeichen));
        Assert.Equal("DL1ABC", vm.AusgewaehlteStation.Rufzeichen);
        Assert.Equal("1/4 Station(en) gefiltert", vm.SucheInfo);

        // "bake" matches only the target station's name, so the selection moves there.
        vm.Suche = "bake";
        Assert.Equal("DB0NFB", vm.AusgewaehlteStation.Rufzeichen);

        // Clearing the search shows all four stations again but keeps the last selection instead
        // of resetting it.
        vm.Suche = "";
        Assert.Equal(4, vm.GefilterteStationen.Count);
        Assert.Equal("DB0NFB", vm.AusgewaehlteStation.Rufzeichen);
        Assert.Equal("4 bekannte Station(en)", vm.SucheInfo);
    }

    [Fact]
    public void Ziel_uebernehmen_gibt_die_ausgewaehlte_Station_weiter()
    {
        var uebernommen = new List<string>();
        var vm = new MeshKartenFensterViewModel(Daten(), uebernommen.Add);

        // A lower-case callsign selects the station, and the callback and the texts receive it in
        // upper case.
        vm.AusgewaehltesRufzeichen = "dl1abc";
        vm.ZielUebernehmenCommand.Execute(null);

        Assert.Equal(["DL1ABC"], uebernommen);
        Assert.Equal("DL1ABC", vm.ZielRufzeichen);
        Assert.Equal("Aktuelles Ziel: DL1ABC", vm.AuswahlInfo);
        Assert.Equal("Ziel übernommen: DL1ABC.", vm.ModusAnzeige);
    }

    [Fact]
    public void Ziel_uebernehmen_ohne_Auswahl_ruft_nichts_auf()
    {
        var uebernommen = new List<string>();
        // With empty map data nothing can be selected, so the command must report that and leave
        // the callback uncalled.
        var vm = new MeshKartenFensterViewModel(new MeshKartenDaten([], [], [], "", "Leer."), uebernommen.Add);

        vm.ZielUebernehmenCommand.Execute(null);

        Assert.Empty(uebernommen);
        Assert.Equal("Kein Ziel ausgewählt.", vm.ModusAnzeige);
    }
}
