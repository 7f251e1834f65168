using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Haelt einen einzelnen Teilabschnitt des Technikvorstarts fest.
/// </summary>
public sealed record FunkbrueckeBetaTechnikVorstartProbelaufSchritt(
    string Bereich,
    string Status,
    string Ergebnis,
    string? Sperre,
    string NaechsteAktion);
