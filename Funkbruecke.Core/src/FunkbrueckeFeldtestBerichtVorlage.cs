/*
 * Holds one report as an immutable positional record made of an id, a timestamp, text fields, an
 * overview, section and attachment lists, a check object and two note objects.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Generated record equality compares the two list properties by reference, so two reports whose
/// lists hold equal items in different list instances are unequal.
/// </summary>
public sealed record FunkbrueckeFeldtestBerichtVorlage(
    string BerichtId,
    DateTimeOffset ErstelltAm,
    string Titel,
    string Gesamtstatus,
    string Zusammenfassung,
    string NaechsteAktion,
    FunkbrueckeFeldtestExportUebersicht Uebersicht,
    IReadOnlyList<FunkbrueckeFeldtestBerichtAbschnitt> Abschnitte,
    IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> Anlagen,
    FunkbrueckeFeldtestBerichtPruefung Pruefung,
    FunkbrueckeFeldtestNotizen Notizen,
    FunkbrueckeFeldteamNotizen Feldteam);
