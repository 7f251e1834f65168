/*
 * Turns one core execution step into a flat row of display strings, copying each text field
 * unchanged and reformatting only the step number.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegDurchfuehrungsschrittZeile(
    string Nummer,
    string Status,
    string Art,
    string Ziel,
    string Abhakpunkt,
    string Ergebnisziel,
    string NachversuchVorbereitung,
    string NaechsteAktion)
{
    /// <summary>
    /// The "00" format pads the number to at least two digits, so step 7 shows as 07 while 123
    /// stays 123.
    /// </summary>
    public FeldtestBetaFolgebelegDurchfuehrungsschrittZeile(
        FunkbrueckeBetaFolgebelegDurchfuehrungsschritt schritt)
        : this(
            schritt.Nummer.ToString("00"),
            schritt.Status,
            schritt.Art,
            schritt.Ziel,
            schritt.Abhakpunkt,
            schritt.Ergebnisziel,
            schritt.NachversuchVorbereitung,
            schritt.NaechsteAktion)
    {
    }
}
