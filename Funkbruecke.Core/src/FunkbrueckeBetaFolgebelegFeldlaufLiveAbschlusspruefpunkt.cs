/*
 * Immutable positional record holding eight values for one numbered point; two instances are equal
 * when every value matches.
 */
namespace Funkbruecke.Core.Kern
{
    public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlusspruefpunkt(
        int Nummer,
        string Bereich,
        string Status,
        string Befund,
        string Erwartung,
        string Nachweis,
        string NaechsteAktion,
        bool Blockierend);
}
