/*
 * Flattens one core point into a record of six strings, copying five text fields unchanged.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFeldlaufAbschlussentscheidungPunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Pflicht,
    string NaechsteAktion)
{
    /// <summary>
    /// The "00" format pads Nummer to at least two digits: 3 gives "03", while 123 stays "123".
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufAbschlussentscheidungPunktZeile(FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt punkt)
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
