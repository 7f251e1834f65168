/*
 * Holds one Speicherprüfpunkt as an immutable row of seven display strings, filled directly or
 * from the core punkt.
 */
namespace Funkbruecke.App.ViewModels;

/// <summary>Read-only Feldlauf-Live-Zeile der Speicherprüfpunkte.</summary>
public sealed record FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefpunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion,
    string Blockierend)
{
    /// <summary>
    /// Uses the same two-digit numbering as the other rows (9 gives "09"), but a non-blocking point
    /// reads "prüfbar" here instead of "belegt".
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefpunktZeile(
        Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefpunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Bereich,
            punkt.Status,
            punkt.Befund,
            punkt.Erwartung,
            punkt.NaechsteAktion,
            punkt.Blockierend ? "blockierend" : "prüfbar")
    {
    }
}
