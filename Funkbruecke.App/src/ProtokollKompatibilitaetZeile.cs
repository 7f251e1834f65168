using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// GUI-Zeile für eine rechtswahrende Kompatibilitätsregel.
/// </summary>
/// <param name="Bereich">Geprüfter Vertrag oder Protokollbereich.</param>
/// <param name="Erwartung">Geprüfte Erwartung.</param>
/// <param name="Status">Kompatibilitätsbeurteilung.</param>
/// <param name="Wirkung">Wirkung für Austausch und Feldtest.</param>
/// <param name="Diagnose">Nutzerkommunikation oder Ausschlussgrund.</param>
public sealed record ProtokollKompatibilitaetZeile(
    string Bereich,
    string Erwartung,
    string Status,
    string Wirkung,
    string Diagnose)
{
    /// <summary>
    /// Erstellt eine GUI-Zeile aus einer Kompatibilitätsregel des Core.
    /// </summary>
    /// <param name="regel">Rechtswahrende Kompatibilitätsregel.</param>
    public ProtokollKompatibilitaetZeile(FunkbrueckeProtokollKompatibilitaetsRegel regel)
        : this(
            regel.Bereich,
            regel.Erwartung,
            FormatiereStatus(regel.Status),
            regel.Wirkung,
            regel.Diagnose)
    {
    }

    /// <summary>
    /// Formatiert den Kompatibilitätsstatus für die GUI.
    /// </summary>
    /// <param name="status">Rechtswahrender Kompatibilitätsstatus.</param>
    public static string FormatiereStatus(ProtokollKompatibilitaetsStatus status) => status switch
    {
        ProtokollKompatibilitaetsStatus.Erlaubt => "erlaubt",
        ProtokollKompatibilitaetsStatus.Beobachten => "beobachten",
        ProtokollKompatibilitaetsStatus.Gesperrt => "gesperrt",
        _ => status.ToString(),
    };
}
