/*
 * A positional record with status texts, two counts and two read-only lists; its generated
 * equality compares those lists by reference.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFunkdatenPruefung(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    int VollstaendigeSpuren,
    int GesamtSpuren,
    IReadOnlyList<FunkbrueckeBetaFunkspur> Spuren,
    IReadOnlyList<FunkbrueckeBetaFunkspurNacharbeit> Nacharbeiten);
