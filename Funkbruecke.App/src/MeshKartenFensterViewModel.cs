/*
 * Backs a mesh map window by copying the stations and links from a MeshKartenDaten snapshot into
 * observable lists and deriving two filtered views from them. The search text narrows
 * GefilterteStationen, and the view mode decides which links appear in Verbindungen. The selected
 * station and its callsign are kept in step by a pair of change handlers. The apply command passes
 * the chosen callsign to the callback given at construction, then records it as the current
 * target.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MeshKartenFensterViewModel : ViewModelBase
{
    /// <summary>
    /// Receives the callsign chosen in ZielUebernehmen, and is called before the local target
    /// fields are updated.
    /// </summary>
    private readonly Action<string> _zielUebernehmen;
    /// <summary>
    /// Kept so that every status line rebuilt by AktualisiereSichtbareVerbindungen starts with the
    /// snapshot's Status text.
    /// </summary>
    private readonly MeshKartenDaten _daten;

    [ObservableProperty] private string modusAnzeige;
    [ObservableProperty] private string hoverInfo = "Maus über eine Station oder Verbindung bewegen.";
    [ObservableProperty] private string zielRufzeichen;
    [ObservableProperty] private string ausgewaehltesRufzeichen = "";
    [ObservableProperty] private MeshKartenStation ausgewaehlteStation;
    [ObservableProperty] private string ansichtsModus = "Nachbarn";
    [ObservableProperty] private string suche = "";

    public ObservableCollection<MeshKartenStation> Stationen { get; } = new();
    public ObservableCollection<MeshKartenStation> GefilterteStationen { get; } = new();
    public ObservableCollection<MeshKartenVerbindung> AlleVerbindungen { get; } = new();
    public ObservableCollection<MeshKartenVerbindung> Verbindungen { get; } = new();
    public ObservableCollection<string> AnsichtsModi { get; } = new() { "Nachbarn", "Beste Route", "Alle Routen" };

    public MeshKartenFensterViewModel(MeshKartenDaten daten, Action<string> zielUebernehmen)
    {
        _daten = daten;
        _zielUebernehmen = zielUebernehmen;
        ModusAnzeige = daten.Status;
        ZielRufzeichen = daten.ZielRufzeichen;

        foreach (var station in daten.Stationen)
            Stationen.Add(station);
        // Runs before AusgewaehlteStation is set, so with an empty Suche it already selects the
        // first station; the assignment below then overrides that choice.
        AktualisiereGefilterteStationen();

        foreach (var verbindung in daten.Verbindungen)
            AlleVerbindungen.Add(verbindung);

        // Assigning the default "Nachbarn" again raises no change, so OnAnsichtsModusChanged does
        // not fire here and the links are filled explicitly below.
        foreach (var modus in AnsichtsModi)
        {
            if (modus == "Nachbarn")
            {
                AnsichtsModus = modus;
                break;
            }
        }

        AktualisiereSichtbareVerbindungen();
        // Prefers the station whose callsign matches the target regardless of case, then the first
        // station not marked as own, then the first station of all; with no stations the selection
        // stays null.
        AusgewaehlteStation = Stationen.FirstOrDefault(station =>
                                  station.Rufzeichen.Equals(ZielRufzeichen, StringComparison.OrdinalIgnoreCase))
                              ?? Stationen.FirstOrDefault(station => !station.EigeneStation)
                              ?? Stationen.FirstOrDefault();
    }

    /// <summary>
    /// These are computed properties, so each one is raised by hand after the data it reads
    /// changes.
    /// </summary>
    public string AuswahlInfo => string.IsNullOrWhiteSpace(ZielRufzeichen)
        ? "Aktuelles Ziel: nicht gesetzt"
        : $"Aktuelles Ziel: {ZielRufzeichen}";

    public string LinienInfo => $"{Verbindungen.Count} sichtbare Verbindung(en)";

    public string SucheInfo => string.IsNullOrWhiteSpace(Suche)
        ? $"{Stationen.Count} bekannte Station(en)"
        : $"{GefilterteStationen.Count}/{Stationen.Count} Station(en) gefiltert";

    partial void OnZielRufzeichenChanged(string value) => OnPropertyChanged(nameof(AuswahlInfo));

    partial void OnAusgewaehltesRufzeichenChanged(string value)
    {
        // A blank callsign leaves the current selection untouched.
        if (string.IsNullOrWhiteSpace(value)) return;
        var station = Stationen.FirstOrDefault(eintrag =>
            eintrag.Rufzeichen.Equals(value, StringComparison.OrdinalIgnoreCase));
        // The Equals check stops the two change handlers from setting each other in a loop; an
        // unknown callsign leaves the selection as it is.
        if (station is not null && !Equals(AusgewaehlteStation, station))
            AusgewaehlteStation = station;
    }

    partial void OnAusgewaehlteStationChanged(MeshKartenStation value)
    {
        // A null selection, for example after a search with no hits, keeps the last callsign and
        // hover text, and ZielUebernehmen can still fall back on that callsign.
        if (value is null) return;
        AusgewaehltesRufzeichen = value.Rufzeichen;
        HoverInfo = value.PopupText;
    }

    partial void OnAnsichtsModusChanged(string value) => AktualisiereSichtbareVerbindungen();

    partial void OnSucheChanged(string value) => AktualisiereGefilterteStationen();

    [RelayCommand]
    private void ZielUebernehmen()
    {
        var ziel = AusgewaehlteStation?.Rufzeichen ?? AusgewaehltesRufzeichen;
        if (string.IsNullOrWhiteSpace(ziel))
        {
            ModusAnzeige = "Kein Ziel ausgewählt.";
            return;
        }

        // The callback runs before the local state is updated, so if it throws, ZielRufzeichen and
        // ModusAnzeige stay unchanged.
        _zielUebernehmen(ziel);
        ZielRufzeichen = ziel;
        ModusAnzeige = "Ziel übernommen: " + ziel + ".";
    }

    [RelayCommand]
    private void NachbarnAusgewaehlterStationAnzeigen() => AnsichtsModus = "Nachbarn";

    [RelayCommand]
    private void RouteZwischenAngezeigtenStationenAnzeigen() => AnsichtsModus = "Beste Route";

    [RelayCommand]
    private void GesamteKarteAnzeigen() => AnsichtsModus = "Alle Routen";

    private void AktualisiereSichtbareVerbindungen()
    {
        Verbindungen.Clear();
        // Any mode other than the two named ones, including "Nachbarn", shows only the links
        // marked Aktuell.
        var quelle = AnsichtsModus switch
        {
            "Beste Route" => AlleVerbindungen.Where(verbindung => verbindung.IstBesteRoute),
            "Alle Routen" => AlleVerbindungen.AsEnumerable(),
            _ => AlleVerbindungen.Where(verbindung => verbindung.Aktuell)
        };

        foreach (var verbindung in quelle)
            Verbindungen.Add(verbindung);

        // "Beste Route" with no best-route links yields Status plus " Keine berechnete Route nach
        // " and the target; otherwise, for example, Status plus " Ansicht: Alle Routen, 12
        // Linie(n)."
        ModusAnzeige = AnsichtsModus == "Beste Route" && Verbindungen.Count == 0
            ? _daten.Status + " Keine berechnete Route nach " + ZielRufzeichen + "."
            : $"{_daten.Status} Ansicht: {AnsichtsModus}, {Verbindungen.Count} Linie(n).";
        OnPropertyChanged(nameof(LinienInfo));
    }

    private void AktualisiereGefilterteStationen()
    {
        GefilterteStationen.Clear();
        // Surrounding spaces are ignored, and a blank search lists all stations.
        var suchbegriff = Suche.Trim();
        var quelle = string.IsNullOrWhiteSpace(suchbegriff)
            ? Stationen
            : Stationen.Where(station => PasstZurSuche(station, suchbegriff));

        foreach (var station in quelle)
            GefilterteStationen.Add(station);

        // The selection survives filtering only while it still matches; otherwise the first hit is
        // selected, or null when nothing matches.
        if (AusgewaehlteStation is null || !GefilterteStationen.Contains(AusgewaehlteStation))
            AusgewaehlteStation = GefilterteStationen.FirstOrDefault();

        OnPropertyChanged(nameof(SucheInfo));
    }

    private static bool PasstZurSuche(MeshKartenStation station, string suchbegriff)
        => Enthaelt(station.Rufzeichen, suchbegriff)
           || Enthaelt(station.Name, suchbegriff)
           || Enthaelt(station.Locator, suchbegriff)
           || Enthaelt(station.StandortQth, suchbegriff)
           || Enthaelt(station.Trx, suchbegriff)
           || Enthaelt(station.Antenne, suchbegriff)
           || Enthaelt(station.SoftwareVersion, suchbegriff)
           || Enthaelt(station.VersionsHinweis, suchbegriff);

    /// <summary>
    /// Blank fields never match; matching is a case-insensitive substring test, so "dl1" finds
    /// "DL1ABC".
    /// </summary>
    private static bool Enthaelt(string text, string suchbegriff)
        => !string.IsNullOrWhiteSpace(text)
           && text.Contains(suchbegriff, StringComparison.OrdinalIgnoreCase);
}
