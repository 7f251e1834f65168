/*
 * Immutable record bundling a timestamp, status texts, a readiness flag and a read-only list of
 * point entries.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// AnzahlPunkte and BlockierendePunkte are stored, not derived from Punkte, so whoever builds this
/// must keep them matching.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag(
    DateTimeOffset ErstelltAm,
    string Status,
    bool AuftragBereit,
    int AnzahlPunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Startauftragszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftragpunkt> Punkte)
{
}
