namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein Schritt des Versuchlaufs mit Handgriff, Pflichtnotiz und Erfolgskriterium.
/// </summary>
public sealed record FunkbrueckeBetaVersuchslaufkarteSchritt(
    int Nummer,
    string Phase,
    string Status,
    string Handgriff,
    string Pflichtnotiz,
    string Erfolgskriterium,
    string NaechsteAktion);
