/*
 * Immutable positional record holding one numbered entry as five strings, compared by value.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidungspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze,
    string NaechsteAktion);
