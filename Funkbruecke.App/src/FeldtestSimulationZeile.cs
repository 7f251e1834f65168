/*
 * Copies one core FunkbrueckeFeldtestSimulationFall into an immutable row whose seven string
 * values pass through unchanged, with no formatting.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestSimulationZeile(
    string Kennung,
    string Bereich,
    string Ausloeser,
    string ErwartetesVerhalten,
    string Nachweis,
    string NaechsteAktion,
    string Status)
{
    /// <summary>
    /// A null simulation throws NullReferenceException when its first property is read.
    /// </summary>
    public FeldtestSimulationZeile(Core.Kern.FunkbrueckeFeldtestSimulationFall simulation)
        : this(
            simulation.Kennung,
            simulation.Bereich,
            simulation.Ausloeser,
            simulation.ErwartetesVerhalten,
            simulation.Nachweis,
            simulation.NaechsteAktion,
            simulation.Status)
    {
    }
}
