/*
 * Two immutable, value-compared records pair free-text status fields with a read-only list of
 * FunkbrueckeBetaPraxisstartPruefpunkt entries.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaPraxisstart(
    string Status,
    bool EchteHardwareBereit,
    bool MehrstationsversuchDarfStarten,
    string Freigabe,
    string Kurzfassung,
    string Entscheidung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaPraxisstartPruefpunkt> Pruefpunkte);

/// <summary>
/// Repeats the status, release, text and checkpoint-list fields of FunkbrueckeBetaPraxisstart but
/// drops both hardware flags, adding a DateTimeOffset timestamp, call sign and station strings, a
/// completeness flag and a Protokollzeile string.
/// </summary>
public sealed record FunkbrueckeBetaPraxisstartProtokoll(
    DateTimeOffset ErstelltAm,
    string TestleiterRufzeichen,
    string Station,
    string Gegenstation,
    string Status,
    string Freigabe,
    bool ProtokollVollstaendig,
    string Kurzfassung,
    string Entscheidung,
    string NaechsteAktion,
    string Protokollzeile,
    IReadOnlyList<FunkbrueckeBetaPraxisstartPruefpunkt> Pruefpunkte);
