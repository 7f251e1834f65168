/*
 * Immutable string row copied from a FunkbrueckeBetaTechnischeStartfreigabePruefpunkt, which,
 * unlike the start-check row, also carries PflichtVorTx.
 */
namespace Funkbruecke.App.ViewModels;

using Funkbruecke.Core.Kern;

public sealed record FeldtestBetaTechnischeStartfreigabeZeile(
    string Bereich,
    string Status,
    string Befund,
    string PflichtVorTx,
    string NaechsteAktion)
{
    /// <summary>
    /// Every value passes through unchanged, with no formatting or defaults applied.
    /// </summary>
    public FeldtestBetaTechnischeStartfreigabeZeile(
        FunkbrueckeBetaTechnischeStartfreigabePruefpunkt pruefpunkt) : this(
        pruefpunkt.Bereich,
        pruefpunkt.Status,
        pruefpunkt.Befund,
        pruefpunkt.PflichtVorTx,
        pruefpunkt.NaechsteAktion)
    {
    }
}
