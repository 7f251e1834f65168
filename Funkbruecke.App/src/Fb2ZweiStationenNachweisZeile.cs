namespace Funkbruecke.App.ViewModels;

/// <summary>
/// UI-Zeile fuer genau einen lokalen FB2-Nachweisschritt.
/// </summary>
public sealed record Fb2ZweiStationenNachweisZeile(
    string Nummer,
    string Schritt,
    string Status,
    string Pflichtnachweis,
    string NaechsteAktion,
    string Abbruchregel);

/// <summary>
/// Live-Darstellung eines FB2-Nachweisschritts im lokalen Dockpanel.
/// Sichtbarkeit ist kein Sendefreigabe-Pfad.
/// </summary>
public sealed record Fb2ZweiStationenLiveSchrittZeile(
    string Nummer,
    string Schritt,
    string Status,
    string Nachweis,
    string NaechsteAktion);
