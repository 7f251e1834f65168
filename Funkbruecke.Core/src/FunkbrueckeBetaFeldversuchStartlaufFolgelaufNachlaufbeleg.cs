/*
 * An immutable positional record bundling a timestamp, status text, a readiness flag, stored point
 * counts and a read-only list of Nachlaufpunkt entries.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg(
    DateTimeOffset ErstelltAm,
    string Status,
    bool BelegBereit,
    int AnzahlPunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Nachlaufzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufpunkt> Punkte);
