/*
 * Immutable string row built from a FunkbrueckeBetaTechnikVorstartProbelaufSchritt, copying its
 * texts and rendering its number as fixed text.
 */
namespace Funkbruecke.App.ViewModels;

using System.Globalization;
using Funkbruecke.Core.Kern;

public sealed record FeldtestBetaTechnikVorstartProbelaufZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Simulation,
    string Erwartung,
    string NaechsteAktion)
{
    /// <summary>
    /// Invariant culture makes the "00" padding independent of the current culture, so 7 always
    /// becomes "07".
    /// </summary>
    public FeldtestBetaTechnikVorstartProbelaufZeile(FunkbrueckeBetaTechnikVorstartProbelaufSchritt schritt) : this(
        schritt.Nummer.ToString("00", CultureInfo.InvariantCulture),
        schritt.Bereich,
        schritt.Status,
        schritt.Simulation,
        schritt.Erwartung,
        schritt.NaechsteAktion)
    {
    }
}
