/*
 * Immutable value records that describe a coupling acceptance check and its individual
 * checkpoints.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2NachbarModusKopplungsPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// Bundles the pass flag and summary texts with the practice result and the list of checkpoints.
/// </summary>
public sealed record Fb2NachbarModusKopplungsAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2NachbarModusPraxisErgebnis Praxis,
    IReadOnlyList<Fb2NachbarModusKopplungsPunkt> Punkte);
