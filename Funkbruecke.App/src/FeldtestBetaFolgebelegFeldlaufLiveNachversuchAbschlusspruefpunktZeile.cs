using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>Read-only Feldlauf-Live-Zeile der Abschluss-Nachprüfung nach einem Nachversuch.</summary>
public sealed record FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlusspruefpunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Befund,
    string NaechsteAktion,
    string Blockierend)
{
    /// <summary>
    /// Nummer im Format "00"; Blockierend false wird "belegt", true "blockierend", wie in den
    /// übrigen Abschlusszeilen.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlusspruefpunktZeile(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlusspruefpunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Bereich,
            punkt.Status,
            punkt.Befund,
            punkt.NaechsteAktion,
            punkt.Blockierend ? "blockierend" : "belegt")
    {
    }
}
