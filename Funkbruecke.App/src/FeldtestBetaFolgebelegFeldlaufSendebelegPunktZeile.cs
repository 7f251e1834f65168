/*
 * Maps one core point onto six string fields, passing the text values straight through.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFeldlaufSendebelegPunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Pflicht,
    string NaechsteAktion)
{
    /// <summary>
    /// "00" left-pads Nummer with a zero below ten, so 9 reads "09" and 11 reads "11".
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufSendebelegPunktZeile(FunkbrueckeBetaFolgebelegFeldlaufSendebelegPunkt punkt)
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
