/*
 * Maps a core follow-up attempt point into a row of display strings, passing phase, feedback
 * status, attempt field, takeover rule and open rework through unchanged.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFeldlaufNachversuchPunktZeile(
    string Nummer,
    string Phase,
    string Rueckwirkungsstatus,
    string NachversuchFeld,
    string UebernahmeRegel,
    string OffeneNacharbeit,
    string NaechsteAktion)
{
    /// <summary>
    /// Only the number changes form: "00" pads single digits, so 4 becomes 04.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufNachversuchPunktZeile(
        FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Phase,
            punkt.Rueckwirkungsstatus,
            punkt.NachversuchFeld,
            punkt.UebernahmeRegel,
            punkt.OffeneNacharbeit,
            punkt.NaechsteAktion)
    {
    }
}
