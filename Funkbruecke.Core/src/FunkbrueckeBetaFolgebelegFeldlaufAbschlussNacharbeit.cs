/*
 * Declares immutable positional records with value equality and no logic of their own; the
 * aggregate record carries a list of item records, and the protocol record is declared separately.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// MehrstationsFallNummer is nullable, so an item may carry no case number.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeitspunkt(
    int Nummer,
    string Kategorie,
    string Status,
    int? MehrstationsFallNummer,
    string Ziel,
    string Pflichtfeld,
    string Befund,
    string NaechsteAktion,
    string Marker);

/// <summary>
/// Nothing here derives the counts or AbschlussBereit from Punkte; whoever builds the record must
/// keep them consistent.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit(
    string Status,
    bool AbschlussBereit,
    int Pruefpunkte,
    int OffenePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeitspunkt> Punkte);

public sealed record FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokollPunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
