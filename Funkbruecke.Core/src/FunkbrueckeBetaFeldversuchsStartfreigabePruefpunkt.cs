/*
 * Immutable record for one check item, in which every field is a plain string.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchsStartfreigabePruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion);
