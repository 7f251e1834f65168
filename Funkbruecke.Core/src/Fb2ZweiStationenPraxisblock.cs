using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ergebnis für den nächsten Prüfungsblock zweier Stationen.
/// </summary>
public sealed record Fb2ZweiStationenPraxisblock(
    bool IstBereit,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2ZweiStationenPraxisblockPunkt> Punkte);
