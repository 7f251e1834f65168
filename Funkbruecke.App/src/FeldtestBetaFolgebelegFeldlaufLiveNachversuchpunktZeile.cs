/*
 * Holds one Nachversuchpunkt as an immutable row of nine display strings, filled either directly
 * or copied field by field from the core punkt by the second constructor.
 */
namespace Funkbruecke.App.ViewModels;

/// <summary>Read-only Feldlauf-Live-Zeile der Nachversuchpunkte.</summary>
public sealed record FeldtestBetaFolgebelegFeldlaufLiveNachversuchpunktZeile(
    string Nummer,
    string Prioritaet,
    string Ziel,
    string Status,
    string Grund,
    string Quelle,
    string Nachweisziel,
    string NaechsteAktion,
    string Blockierend)
{
    /// <summary>
    /// Formats Nummer with at least two digits, so 3 becomes "03", and shows Blockierend as
    /// "blockierend" when true, otherwise "belegt".
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufLiveNachversuchpunktZeile(
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Prioritaet,
            punkt.Ziel,
            punkt.Status,
            punkt.Grund,
            punkt.Quelle,
            punkt.Nachweisziel,
            punkt.NaechsteAktion,
            punkt.Blockierend ? "blockierend" : "belegt")
    {
    }
}
