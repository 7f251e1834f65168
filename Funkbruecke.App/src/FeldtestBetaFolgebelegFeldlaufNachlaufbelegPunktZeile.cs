/*
 * Copies one core point into a record of six strings, reformatting only its number.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFeldlaufNachlaufbelegPunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Pflicht,
    string NaechsteAktion)
{
    /// <summary>
    /// Nummer.ToString("00") keeps the number width at least two, e.g. 5 to "05", 42 unchanged.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufNachlaufbelegPunktZeile(FunkbrueckeBetaFolgebelegFeldlaufNachlaufbelegPunkt punkt)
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
