/*
 * Immutable string row that copies the five values of a FunkbrueckeBetaNachweisPaketEintrag
 * unchanged, so code reading it needs no core type.
 */
namespace Funkbruecke.App.ViewModels;

using Funkbruecke.Core.Kern;

public sealed record FeldtestBetaNachweisPaketZeile(
    string Name,
    string Status,
    string Quelle,
    string MussEnthalten,
    string NaechsteAktion)
{
    public FeldtestBetaNachweisPaketZeile(FunkbrueckeBetaNachweisPaketEintrag eintrag) : this(
        eintrag.Name,
        eintrag.Status,
        eintrag.Quelle,
        eintrag.MussEnthalten,
        eintrag.NaechsteAktion)
    {
    }
}
