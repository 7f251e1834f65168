using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// GUI-Zeile für eine rechtswahrende Protokollschicht.
/// </summary>
/// <param name="Kennung">Technische oder anwenderrelevante Kennung der Schicht.</param>
/// <param name="Version">Sichtbar geführte Schichtstufe.</param>
/// <param name="Status">Betriebszustand der Schicht.</param>
/// <param name="Zweck">Verantwortung der Schicht.</param>
/// <param name="Grenze">Nicht ableitbare Grenze der Schicht.</param>
public sealed record ProtokollSchichtZeile(
    string Kennung,
    string Version,
    string Status,
    string Zweck,
    string Grenze)
{
    /// <summary>
    /// Erstellt eine GUI-Zeile aus einer fachlichen Schichtbeschreibung des Core.
    /// </summary>
    /// <param name="schicht">Rechtswahrende Schichtbeschreibung.</param>
    public ProtokollSchichtZeile(FunkbrueckeProtokollSchicht schicht)
        : this(
            schicht.Kennung,
            schicht.Version,
            FormatiereStatus(schicht.Status),
            schicht.Zweck,
            schicht.Grenze)
    {
    }

    /// <summary>
    /// Maps each known core status to its German display label. The capitalisation differs on
    /// purpose per value (Arbeitsfassung and Labor are nouns). An enum value added in the core
    /// without a case here is not rejected: it falls through to the enum name, so the row still
    /// shows, only unlocalised.
    /// </summary>
    private static string FormatiereStatus(ProtokollBetriebsstatus status) => status switch
    {
        ProtokollBetriebsstatus.Produktiv => "produktiv",
        ProtokollBetriebsstatus.Arbeitsfassung => "Arbeitsfassung",
        ProtokollBetriebsstatus.Labor => "Labor",
        ProtokollBetriebsstatus.Geplant => "geplant",
        _ => status.ToString(),
    };
}
