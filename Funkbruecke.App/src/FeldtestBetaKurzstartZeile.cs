/*
 * Immutable string row copied from a FunkbrueckeBetaKurzstartSchritt, with the step number turned
 * into text.
 */
namespace Funkbruecke.App.ViewModels;

using Funkbruecke.Core.Kern;

public sealed record FeldtestBetaKurzstartZeile(
    string Nummer,
    string Rolle,
    string Aufgabe,
    string ErwarteterNachweis,
    string Status,
    string NaechsteAktion)
{
    /// <summary>
    /// Format "00" pads the number to at least two digits, so 3 becomes "03" and 12 stays "12".
    /// </summary>
    public FeldtestBetaKurzstartZeile(FunkbrueckeBetaKurzstartSchritt schritt) : this(
        schritt.Nummer.ToString("00"),
        schritt.Rolle,
        schritt.Aufgabe,
        schritt.ErwarteterNachweis,
        schritt.Status,
        schritt.NaechsteAktion)
    {
    }
}
