/*
 * Immutable record holding five string fields for one checkpoint entry, compared by value.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaEchterVersuchPruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string PflichtImVersuch,
    string NaechsteAktion);
