using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Fasst die verbindlichen Voraussetzungen des ersten internen Feldversuchs
/// zusammen.
/// </summary>
public sealed record FunkbrueckeBetaStartpaket(
    string Status,
    bool FeldversuchStartklar,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaStartpaketEintrag> Eintraege);
