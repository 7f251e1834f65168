/*
 * Immutable record of a net participant with role, optional location details and last-heard time.
 */
namespace Funkbruecke.Core.Kern;

public sealed record NetzTeilnehmer(
    string Rufzeichen,
    string Name,
    NetzRolle Rolle,
    string? Standort,
    string? Locator,
    string? Status,
    DateTimeOffset ZuletztGehoert);
