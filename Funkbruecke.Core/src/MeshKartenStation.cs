/*
 * Two immutable positional records hold map data: one per station and one per link between two
 * stations. Both carry a popup text and a last-heard time, and as records they compare by value
 * over all fields.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The coordinates are nullable, so a station may have no position, while the span fields always
/// hold a value.
/// </summary>
public sealed record MeshKartenStation(
    string Rufzeichen,
    string Name,
    string Locator,
    string StandortQth,
    string Trx,
    string Antenne,
    string Zusatzangaben,
    string SoftwareVersion,
    string VersionsHinweis,
    bool KompatibilitaetsWarnung,
    DateTimeOffset ZuletztGehoert,
    bool Aktuell,
    bool EigeneStation,
    double? BreiteGrad,
    double? LaengeGrad,
    double BreitenSpanneGrad,
    double LaengenSpanneGrad,
    int LocatorLaenge,
    string Genauigkeit,
    string PopupText);

/// <summary>
/// Both endpoints are plain call-sign strings, not references to station records.
/// </summary>
public sealed record MeshKartenVerbindung(
    string VonRufzeichen,
    string NachRufzeichen,
    string Modus,
    int QualitaetProzent,
    int LatenzMs,
    int PaketverlustProzent,
    int VertrauenProzent,
    int AlterSekunden,
    DateTimeOffset ZuletztGehoert,
    bool Aktuell,
    bool IstBesteRoute,
    string PopupText);
