/*
 * Maps a core-layer Abhakpunkt to a view-model row of eight strings, copying seven fields
 * unchanged and formatting Nummer.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFeldlaufAbhakpunktZeile(
    string Nummer,
    string Abschnitt,
    string Status,
    string Abhakpunkt,
    string Quelle,
    string Nachweisziel,
    string Berichtnotiz,
    string NaechsteAktion)
{
    /// <summary>
    /// The "00" format pads Nummer to at least two digits: 3 gives "03", while 12 and 123 stay as
    /// they are.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufAbhakpunktZeile(FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Abschnitt,
            punkt.Status,
            punkt.Abhakpunkt,
            punkt.Quelle,
            punkt.Nachweisziel,
            punkt.Berichtnotiz,
            punkt.NaechsteAktion)
    {
    }
}
