using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Anzeigezeile für einen Schritt des Startlauf-Pakets; alle Spalten sind fertige Texte.
/// </summary>
public sealed record FeldtestBetaFeldversuchStartlaufPaketPunktZeile(
    string Nummer,
    string Schritt,
    string Status,
    string Ziel,
    string Nachweis,
    string NaechsteAktion,
    string Blockierend)
{
    /// <summary>
    /// Nummer im Format "00"; Blockierend als "blockierend"/"frei" wie in der Startlauf-Checkliste.
    /// </summary>
    public FeldtestBetaFeldversuchStartlaufPaketPunktZeile(FunkbrueckeBetaFeldversuchStartlaufPaketPunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Schritt,
            punkt.Status,
            punkt.Ziel,
            punkt.Nachweis,
            punkt.NaechsteAktion,
            punkt.Blockierend ? "blockierend" : "frei")
    {
    }
}
