/*
 * Immutable record of seven strings compared by value: a short status, required fields, three
 * hints and two example texts.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeMehrstationsFeldtestErfassungshilfe(
    string Kurzstatus,
    string Pflichtfelder,
    string BeobachtungHinweis,
    string NachweisHinweis,
    string AbweichungHinweis,
    string BeispielBeobachtung,
    string BeispielNachweis);
