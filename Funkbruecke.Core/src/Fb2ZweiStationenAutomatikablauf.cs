using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ergebnis der Prüfung für die automatische Steuerung zwischen zwei Stationen.
/// </summary>
public sealed record Fb2ZweiStationenAutomatikablauf(
    bool IstBereit,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2ZweiStationenAutomatikpunkt> Punkte);

/// <summary>
/// One checklist entry within Fb2ZweiStationenAutomatikablauf.Punkte. Nummer is text, so the list
/// order, not numeric sorting, decides display sequence.
/// </summary>
public sealed record Fb2ZweiStationenAutomatikpunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
