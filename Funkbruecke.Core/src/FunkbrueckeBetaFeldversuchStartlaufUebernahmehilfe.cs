/*
 * Immutable records hold status snapshots, each with a timestamp, summary text, next-action text
 * and a list of entries; the check snapshot's entries are the numbered point records declared
 * last.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe(
    DateTimeOffset ErstelltAm,
    string Status,
    bool UebernahmeBereit,
    int AnzahlZiele,
    int BlockierendeZiele,
    string Kurzfassung,
    string Uebernahmezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufUebernahmeziel> Ziele);

/// <summary>
/// The counts and ready flag are stored as given; the record does not derive them from Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefung(
    DateTimeOffset ErstelltAm,
    string Status,
    bool PruefungBereit,
    int AnzahlPunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Pruefzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefpunkt> Punkte);

public sealed record FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefpunkt(
    int Nummer,
    string Ziel,
    string Status,
    string Pruefung,
    string Befund,
    string NaechsteAktion,
    bool Blockierend);
