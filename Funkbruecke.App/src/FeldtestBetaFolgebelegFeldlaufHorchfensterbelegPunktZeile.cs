/*
 * Turns one core point into a row of plain strings, so callers can use it without the core type.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFeldlaufHorchfensterbelegPunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Pflicht,
    string NaechsteAktion)
{
    /// <summary>
    /// Only Nummer is transformed; "00" zero-pads it, so 7 becomes "07" and 10 stays "10".
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufHorchfensterbelegPunktZeile(FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbelegPunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Bereich,
            punkt.Status,
            punkt.Befund,
            punkt.Pflicht,
            punkt.NaechsteAktion)
    {
    }
}
