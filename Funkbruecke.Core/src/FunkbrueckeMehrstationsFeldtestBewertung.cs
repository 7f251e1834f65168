/*
 * Bundles a case, three status strings, summary text, next action and an optional result into one
 * value.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ergebnis may be null, so an instance can exist without any result.
/// </summary>
public sealed record FunkbrueckeMehrstationsFeldtestBewertung(
    FunkbrueckeMehrstationsFeldtestfall Fall,
    string Ergebnisstatus,
    string Nachweisstatus,
    string Gesamtstatus,
    string Kurzfassung,
    string NaechsteAktion,
    FunkbrueckeMehrstationsFeldtestErgebnis? Ergebnis);
