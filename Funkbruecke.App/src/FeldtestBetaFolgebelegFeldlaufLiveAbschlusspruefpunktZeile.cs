/*
 * Holds one Abschlussprüfpunkt as an immutable row of eight display strings, filled either
 * directly or from the core punkt through the second constructor.
 */
namespace Funkbruecke.App.ViewModels;

/// <summary>Read-only Feldlauf-Live-Zeile der Abschlussprüfpunkte.</summary>
public sealed record FeldtestBetaFolgebelegFeldlaufLiveAbschlusspruefpunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string Nachweis,
    string NaechsteAktion,
    string Blockierend)
{
    /// <summary>
    /// Pads Nummer to at least two digits (7 becomes "07", 123 stays "123") and turns the
    /// Blockierend flag into "blockierend" when true, otherwise "belegt".
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufLiveAbschlusspruefpunktZeile(
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlusspruefpunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Bereich,
            punkt.Status,
            punkt.Befund,
            punkt.Erwartung,
            punkt.Nachweis,
            punkt.NaechsteAktion,
            punkt.Blockierend ? "blockierend" : "belegt")
    {
    }
}
