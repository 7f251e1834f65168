using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Pruefpunkt der Nachversuchs-Sichtpruefung.
/// </summary>
public sealed record FunkbrueckeBetaNachversuchPruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string PflichtNachVersuch,
    string NaechsteAktion);

/// <summary>
/// Auswertung der Nachversuchs-Sichtpruefung.
/// </summary>
public sealed record FunkbrueckeBetaNachversuchAuswertung(
    string Status,
    bool VersuchBestanden,
    string Kurzfassung,
    string Ergebnis,
    string NaechsteAktion,
    string Berichtzeile,
    IReadOnlyList<FunkbrueckeBetaNachversuchPruefpunkt> Pruefpunkte);
