/*
 * Defines immutable positional records: a single numbered entry with text fields and a Blockierend
 * flag, and a summary record holding a list of such entries.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Entscheidungsregel,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend);

/// <summary>
/// AnzahlPunkte and BlockierendePunkte are stored as passed in; nothing here computes them from
/// Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung(
    DateTimeOffset ErstelltAm,
    string Status,
    bool AbschlussBereit,
    int AnzahlPunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Entscheidungszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungspunkt> Punkte);
