/*
 * Immutable freeze-check result pairing a status, a field-test start flag and texts with its
 * decision list.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeProtokollEinfrierNachweis(
    string Status,
    bool FeldtestStartfaehig,
    string Kurzfassung,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeProtokollEinfrierEntscheidung> Entscheidungen);
