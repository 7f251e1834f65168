/*
 * Wraps a core check point as a display row whose six strings come straight from it, with the
 * number rendered with at least two digits.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// As a positional record, two rows holding equal strings compare equal.
/// </summary>
public sealed record FeldtestBetaFolgebelegFeldlaufPruefpunktZeile(
    string Nummer,
    string Phase,
    string Status,
    string Aufgabe,
    string Nachweis,
    string NaechsteAktion)
{
    public FeldtestBetaFolgebelegFeldlaufPruefpunktZeile(
        FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Nummer.ToString("00"),
            pruefpunkt.Phase,
            pruefpunkt.Status,
            pruefpunkt.Aufgabe,
            pruefpunkt.Nachweis,
            pruefpunkt.NaechsteAktion)
    {
    }
}
