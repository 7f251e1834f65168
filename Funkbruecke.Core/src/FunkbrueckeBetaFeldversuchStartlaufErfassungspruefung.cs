/*
 * Two immutable value-equality records: a numbered check item with a blocking flag, and a
 * timestamped result listing such items.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufErfassungspruefpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Pruefung,
    string Befund,
    string NaechsteAktion,
    bool Blockierend);

/// <summary>
/// Counts and readiness are stored as passed in, never derived from Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung(
    DateTimeOffset ErstelltAm,
    string Status,
    bool PruefungBereit,
    int AnzahlPunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Pruefzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufErfassungspruefpunkt> Punkte);
