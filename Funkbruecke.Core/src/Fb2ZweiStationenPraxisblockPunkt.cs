/*
 * Immutable record holding one numbered entry with its area, status, evidence and next action.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2ZweiStationenPraxisblockPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
