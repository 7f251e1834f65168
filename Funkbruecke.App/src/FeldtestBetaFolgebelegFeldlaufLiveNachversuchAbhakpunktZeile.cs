using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Read-only Feldlauf-Live-Zeile der Nachversuch-Abhakliste. FallNummer ist der Mehrstationsfall
/// der ganzen Liste, damit Öffnen und Erledigen den Zielfall finden; ohne Fall bleibt sie leer.
/// </summary>
public sealed record FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile(
    string Nummer,
    string FallNummer,
    string Ziel,
    string ZielEingabefeld,
    string Status,
    string Abhakstatus,
    string Grund,
    string Quelle,
    string Nachweisziel,
    string VorbereiteterText,
    string Pflichtmerkmale,
    string Erledigungspruefung,
    string NaechsteAktion,
    string Prioritaet,
    string Erledigt,
    string Blockierend)
{
    /// <summary>
    /// Nummer und FallNummer im Format "00"; Erledigt und Blockierend als deutsche Anzeigewörter.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakpunkt punkt,
        int? fallNummer)
        : this(
            punkt.Nummer.ToString("00"),
            fallNummer?.ToString("00") ?? string.Empty,
            punkt.Ziel,
            punkt.ZielEingabefeld,
            punkt.Status,
            punkt.Abhakstatus,
            punkt.Grund,
            punkt.Quelle,
            punkt.Nachweisziel,
            punkt.VorbereiteterText,
            punkt.Pflichtmerkmale,
            punkt.Erledigungspruefung,
            punkt.NaechsteAktion,
            punkt.Prioritaet,
            punkt.Erledigt ? "erledigt" : "offen",
            punkt.Blockierend ? "blockierend" : "belegt")
    {
    }
}
