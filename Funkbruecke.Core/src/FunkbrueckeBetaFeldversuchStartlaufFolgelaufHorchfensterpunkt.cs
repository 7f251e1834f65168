/*
 * Immutable positional record holding one numbered entry with text fields and a blocking flag,
 * compared by value.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Horchregel,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend)
{
}
