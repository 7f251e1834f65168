/*
 * Declares immutable positional records: a simulated field-test case described entirely by
 * strings, and an Ampel holding overall status, summary, next action and a read-only list of
 * checkpoints.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeFeldtestSimulationFall(
    string Kennung,
    string Bereich,
    string Ausloeser,
    string ErwartetesVerhalten,
    string Nachweis,
    string NaechsteAktion,
    string Status);

public sealed record FunkbrueckeFeldtestBetaAmpel(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeFeldtestBetaCheckpunkt> Checkpunkte);
