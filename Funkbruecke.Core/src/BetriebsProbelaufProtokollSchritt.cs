/*
 * Immutable record of one dry-run step with its number, name, status and result.
 */
namespace Funkbruecke.Core.Kern;

public sealed record BetriebsProbelaufProtokollSchritt(
    string Nummer,
    string Name,
    string Status,
    string Ergebnis);
