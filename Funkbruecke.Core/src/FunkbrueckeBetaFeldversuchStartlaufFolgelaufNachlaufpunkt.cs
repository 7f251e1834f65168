/*
 * Declares an immutable record for one numbered follow-up point with its rule, required evidence,
 * next action and blocking flag.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachlaufregel,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend);
