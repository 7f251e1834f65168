namespace Funkbruecke.Core.Kern;

/// <summary>
/// Einzelner Prüfpunkt des Beta-V090-Startkandidaten.
/// </summary>
public sealed record FunkbrueckeBetaV090StartkandidatPruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string PflichtVorV090,
    string NaechsteAktion);
