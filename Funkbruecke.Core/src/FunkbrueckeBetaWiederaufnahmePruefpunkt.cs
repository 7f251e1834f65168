using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt einen einzelnen Vorort-Befund mit Erwartung und naechster Aktion.
/// </summary>
public sealed record FunkbrueckeBetaWiederaufnahmePruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion);
