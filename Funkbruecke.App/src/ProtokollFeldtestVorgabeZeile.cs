using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// GUI-Zeile für eine Feldtestvorgabe des Protokollkernes.
/// </summary>
/// <param name="Bereich">Getesteter Kernbereich.</param>
/// <param name="Erwartung">Beobachtbare Sollwirkung.</param>
/// <param name="Nachweis">Diagnose- oder Protokollquelle der Prüfung.</param>
/// <param name="Status">Kompatibilitätsbeurteilung.</param>
/// <param name="Grenze">Nicht ableitbare Laufzeit- oder Systemgrenze.</param>
/// <param name="MitentwicklerHinweis">Begründung für unveränderliche Bestände.</param>
public sealed record ProtokollFeldtestVorgabeZeile(
    string Bereich,
    string Erwartung,
    string Nachweis,
    string Status,
    string Grenze,
    string MitentwicklerHinweis)
{
    /// <summary>
    /// Erstellt eine GUI-Zeile aus einer fachlichen Feldtestvorgabe des Core.
    /// </summary>
    /// <param name="vorgabe">Rechtswahrende Feldtestvorgabe.</param>
    public ProtokollFeldtestVorgabeZeile(FunkbrueckeProtokollFeldtestVorgabe vorgabe)
        : this(
            vorgabe.Bereich,
            vorgabe.Erwartung,
            vorgabe.Nachweis,
            ProtokollKompatibilitaetZeile.FormatiereStatus(vorgabe.Status),
            vorgabe.Grenze,
            vorgabe.MitentwicklerHinweis)
    {
    }
}
