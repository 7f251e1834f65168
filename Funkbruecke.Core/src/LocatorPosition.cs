/*
 * Carries a locator with its length, degree coordinates, spans and precision label.
 */
namespace Funkbruecke.Core.Kern;

public sealed record LocatorPosition(
    string Locator,
    int LocatorLaenge,
    double BreiteGrad,
    double LaengeGrad,
    double BreitenSpanneGrad,
    double LaengenSpanneGrad,
    string Genauigkeit)
{
    /// <summary>
    /// True only for six-character locators.
    /// </summary>
    public bool IstGebiet => LocatorLaenge == 6;
}
