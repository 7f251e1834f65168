/*
 * Immutable record of one numbered case, with three texts and a success flag.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeMehrstationsFeldtestErgebnis(
    int FallNummer,
    string Beobachtung,
    string Nachweis,
    string Abweichung,
    bool ErfolgBestaetigt);
