/*
 * Two positional records with value equality: a result with a status, a readiness flag and texts,
 * which holds a read-only list of per-phase entries.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchDurchlaufPunkt(
    string Phase,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion);

public sealed record FunkbrueckeBetaFeldversuchDurchlauf(
    string Status,
    bool DurchlaufBereit,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchDurchlaufPunkt> Punkte);
