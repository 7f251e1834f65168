namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Stationsangaben des Hauptfenster-Modells: Rufzeichen mit SSID, Operator, Geräte- und
/// Antennenbeschreibung sowie Standort als Locator und QTH.
/// </summary>
public sealed record StationsprofilDaten(
    string Rufzeichen,
    int Ssid,
    string OperatorName,
    string TrxBeschreibung,
    string AntenneBeschreibung,
    string Locator,
    string Qth);
