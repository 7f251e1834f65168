/*
 * Immutable record holding the seven text fields of one diagnosis hint.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeFeldtestDiagnoseHinweis(
    string Kennung,
    string Lage,
    string Stufe,
    string Ursache,
    string Bedeutung,
    string NaechsteAktion,
    string ImFeldPruefen);
