using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// GUI-Zeile für einen Belegungsstopp-Prüfpunkt des Protokollkernes.
/// </summary>
/// <param name="Bereich">Geprüfter Bestand oder Ausschlussbereich.</param>
/// <param name="Status">Einfriergrund oder laufender Freigabezustand.</param>
/// <param name="Nachweis">Prüfende Quelle oder nächste Diagnosegrundlage.</param>
/// <param name="Grenze">Nicht ableitbare Laufzeitgrenze.</param>
public sealed record ProtokollEinfrierPruefpunktZeile(
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze)
{
    /// <summary>
    /// Erstellt eine GUI-Zeile aus einem fachlichen Prüfpunkt des Core.
    /// </summary>
    /// <param name="punkt">Rechtswahrender Belegungsstopp-Prüfpunkt.</param>
    public ProtokollEinfrierPruefpunktZeile(FunkbrueckeProtokollEinfrierPruefpunkt punkt)
        : this(punkt.Bereich, punkt.Status, punkt.Nachweis, punkt.Grenze)
    {
    }
}
