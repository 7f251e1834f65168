/*
 * Immutable record of five strings describing one named entry, compared by value.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeMehrstationsPflichtfeldEintrag(
    string Name,
    string Status,
    string Fundstelle,
    string Erwartung,
    string NaechsteAktion);
