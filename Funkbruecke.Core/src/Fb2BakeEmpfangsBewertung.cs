/*
 * Defines two immutable records: a compact beacon payload, and the evaluation of a received
 * beacon, which carries that payload together with decision flags and status texts.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// TopologieLinks defaults to null, so it can be absent rather than empty; record equality compares
/// the two lists by reference, not element by element.
/// </summary>
public sealed record Fb2BakeKurzNutzlast(
    string Version,
    string Locator,
    string Qth,
    string Name,
    string Trx,
    string Antenne,
    int ModusNummer,
    int QualitaetProzent,
    IReadOnlyList<Fb2BakeNachbarKurz> Nachbarn,
    IReadOnlyList<Fb2BakeTopologieLinkKurz>? TopologieLinks = null);

public sealed record Fb2BakeEmpfangsBewertung(
    bool IstBake,
    bool IstGueltig,
    bool ImChatAnzeigen,
    bool Weiterleiten,
    bool ModusAushandlungVorbereiten,
    string Gegenstation,
    Fb2BakeKurzNutzlast Bake,
    Fb2Umschlag ModusAnfrage,
    string Status,
    string Detail,
    string NaechsteAktion);
