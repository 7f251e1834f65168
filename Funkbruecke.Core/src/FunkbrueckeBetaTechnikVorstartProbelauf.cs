using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zeigt die Technikstrecke vor dem ersten internen Beta-Send-Live-Lauf als
/// Trockenlauf mit Status, erster Sperre, naechster Aktion und den einzelnen Schritten.
/// </summary>
public sealed record FunkbrueckeBetaTechnikVorstartProbelauf(
    string Status,
    bool TrockenlaufOhneAussendung,
    string Kurzfassung,
    string? ErsteSperre,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaTechnikVorstartProbelaufSchritt> Schritte);
