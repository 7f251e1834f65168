/*
 * Immutable records for a field-test pre-check: one record per checked area, and a summary record
 * that holds those points.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beleg is optional and may be left out when a point is created.
/// </summary>
public sealed record FunkbrueckeProtokollFeldtestoffenVorpruefpunkt(
    string Bereich,
    string Status,
    string Ziel,
    string Pflichtnachweis,
    string NaechsteAktion,
    string Quelle,
    string Beleg = "");

public sealed record FunkbrueckeProtokollFeldtestoffenVorpruefung(
    string Status,
    bool FeldtestStartfaehig,
    string Kurzfassung,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeProtokollFeldtestoffenVorpruefpunkt> Pruefpunkte);
