/*
 * Immutable display row for one field-test diagnostic hint. The constructor copies all seven text
 * fields of the core hint unchanged, in the record's parameter order.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestDiagnoseZeile(
    string Kennung,
    string Lage,
    string Stufe,
    string Ursache,
    string Bedeutung,
    string NaechsteAktion,
    string ImFeldPruefen)
{
    public FeldtestDiagnoseZeile(
        Funkbruecke.Core.Kern.FunkbrueckeFeldtestDiagnoseHinweis hinweis)
        : this(
            hinweis.Kennung,
            hinweis.Lage,
            hinweis.Stufe,
            hinweis.Ursache,
            hinweis.Bedeutung,
            hinweis.NaechsteAktion,
            hinweis.ImFeldPruefen)
    {
    }
}
