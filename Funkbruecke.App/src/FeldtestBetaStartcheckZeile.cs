/*
 * Immutable string row holding a FunkbrueckeBetaStartcheckPruefpunkt's Bereich, Status, Befund and
 * NaechsteAktion, copied one to one by the second constructor.
 */
namespace Funkbruecke.App.ViewModels;

using Funkbruecke.Core.Kern;

public sealed record FeldtestBetaStartcheckZeile(
    string Bereich,
    string Status,
    string Befund,
    string NaechsteAktion)
{
    public FeldtestBetaStartcheckZeile(FunkbrueckeBetaStartcheckPruefpunkt pruefpunkt) : this(
        pruefpunkt.Bereich,
        pruefpunkt.Status,
        pruefpunkt.Befund,
        pruefpunkt.NaechsteAktion)
    {
    }
}
