/*
 * Immutable display row for one step of the multi-station test mode, built from a core step
 * object.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestMehrstationsTestmodusZeile(
    string Nummer,
    string Phase,
    string Rolle,
    string Anweisung,
    string Erfolgskriterium,
    string Status,
    string NaechsteAktion,
    string Funkziel,
    string VorTxPruefung,
    string PaketNachweis,
    string Fehlerreaktion)
{
    /// <summary>
    /// Pads the step number to at least two digits, so 3 becomes "03" and 12 stays "12". The other
    /// ten fields are copied unchanged.
    /// </summary>
    public FeldtestMehrstationsTestmodusZeile(
        Funkbruecke.Core.Kern.FunkbrueckeMehrstationsTestmodusSchritt schritt)
        : this(
            schritt.Nummer.ToString("00"),
            schritt.Phase,
            schritt.Rolle,
            schritt.Anweisung,
            schritt.Erfolgskriterium,
            schritt.Status,
            schritt.NaechsteAktion,
            schritt.Funkziel,
            schritt.VorTxPruefung,
            schritt.PaketNachweis,
            schritt.Fehlerreaktion)
    {
    }
}
