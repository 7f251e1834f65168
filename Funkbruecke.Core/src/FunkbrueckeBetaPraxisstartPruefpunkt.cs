namespace Funkbruecke.Core.Kern;

/// <summary>
/// Prüfpunkt am Bereitschaftstisch für den letzten Schritt vor dem ersten Live-Feldprobelauf.
/// </summary>
public sealed record FunkbrueckeBetaPraxisstartPruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string PflichtImFeld,
    string NaechsteAktion);
