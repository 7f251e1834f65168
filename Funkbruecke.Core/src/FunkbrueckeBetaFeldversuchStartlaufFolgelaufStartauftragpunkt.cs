/*
 * Immutable value-compared record for one numbered point, the element type of the Startauftrag
 * record's Punkte list.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftragpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Startregel,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend)
{
}
