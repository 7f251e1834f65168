/*
 * Flattens a FunkbrueckeBetaFolgebelegFb2MessruecklaufPunkt into an all-string row for display.
 * Only the number is reformatted, and every other field is copied as is.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Kompakte UI-Zeile fuer einen read-only externen FB2-LoRa-Messruecklaufpunkt.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MessruecklaufPunktZeile(
    string Nummer,
    string Phase,
    string Messstatus,
    string Messziel,
    string Laborbefund,
    string NutzbarerNachweis,
    string Risiko,
    string NaechsteAktion)
{
    /// <summary>
    /// The "00" format pads the number to at least two digits (4 becomes "04"), and the other seven
    /// values are handed through unchanged.
    /// </summary>
    public FeldtestBetaFolgebelegFb2MessruecklaufPunktZeile(FunkbrueckeBetaFolgebelegFb2MessruecklaufPunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Phase,
            punkt.Messstatus,
            punkt.Messziel,
            punkt.Laborbefund,
            punkt.NutzbarerNachweis,
            punkt.Risiko,
            punkt.NaechsteAktion)
    {
    }
}
