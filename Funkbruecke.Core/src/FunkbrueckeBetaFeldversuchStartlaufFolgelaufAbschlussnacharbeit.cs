/*
 * Immutable records for a rework report and its items; the report's counts and summary strings sit
 * beside the item list and are not derived from it here.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeit(
    DateTimeOffset ErstelltAm,
    string Status,
    bool NacharbeitBereit,
    int AnzahlPunkte,
    int OffenePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Nacharbeitszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitspunkt> Punkte);

/// <summary>
/// Blockierend is stored apart from Status, so whoever builds an item must keep the two consistent.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nacharbeitsregel,
    string Pflichtnachweis,
    string NaechsteAktion,
    string Marker,
    bool Blockierend);
