namespace Funkbruecke.Core.Kern;

/// <summary>
/// Eine ausgewiesene Stufe der Vier-Stationen-Abnahme.
/// </summary>
public sealed record Fb2MeshVierStationenPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// Ergebnis der Vier-Stationen-Abnahme mit Rundlauf, Stationenkette und Stufen.
/// </summary>
public sealed record Fb2MeshVierStationenAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2MeshPraxisRundlaufErgebnis Rundlauf,
    IReadOnlyList<string> Stationenkette,
    IReadOnlyList<Fb2MeshVierStationenPunkt> Punkte);
