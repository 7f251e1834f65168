/*
 * Immutable record with value equality that bundles a checklist's status, two flags, two counts, a
 * summary and a next action with its read-only list of points.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFeldlaufAbhakplan(
    string Status,
    bool FeldlaufDarfBeginnen,
    bool Fb2HinweisEingebunden,
    int Abhakpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt> Punkte);
