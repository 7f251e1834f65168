#nullable enable

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Nennt pro Prüfpunkt Nummer, Bereich, Status sowie Bewertung fehlender oder vorhandener Nachweise.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufNachweisabgleichPruefpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion,
    bool Blockierend);
