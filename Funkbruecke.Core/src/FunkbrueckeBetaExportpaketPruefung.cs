/*
 * Immutable records hold the result of a check of the beta export package: overall status, a
 * completeness flag, a summary, the next action and per-file check points.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Read-only Pruefung des Beta-Exportpakets.
/// </summary>
public sealed record FunkbrueckeBetaExportpaketPruefung(
    string Status,
    bool PaketVollstaendig,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaExportpaketPruefpunkt> Pruefpunkte);

/// <summary>
/// One check point for one file, with the requirement stored as text rather than a flag.
/// </summary>
public sealed record FunkbrueckeBetaExportpaketPruefpunkt(
    string Datei,
    string Status,
    string Befund,
    string Pflicht,
    string NaechsteAktion);
