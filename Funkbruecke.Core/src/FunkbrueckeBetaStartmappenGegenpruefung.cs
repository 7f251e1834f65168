/*
 * Immutable cross-check result with a status, a field-trial flag, a summary, a next action and its
 * check points.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaStartmappenGegenpruefung(
    string Status,
    bool FeldversuchBelegbar,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaStartmappenGegenpruefpunkt> Pruefpunkte);
