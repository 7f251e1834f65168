using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertet die bestaetigten Vorort-Voraussetzungen vor der manuellen
/// Wiederaufnahme.
/// </summary>
public sealed record FunkbrueckeBetaWiederaufnahmePruefung(
    string Status,
    bool DarfFortsetzen,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaWiederaufnahmePruefpunkt> Pruefpunkte);
