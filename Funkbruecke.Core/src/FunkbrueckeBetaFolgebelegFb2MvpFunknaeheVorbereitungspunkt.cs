namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt einen konkreten Versuchs- oder Nachweispunkt für FB2-FT8-Funknähe.
/// </summary>
/// <param name="Nummer">Reihenfolge des Punkts im ausgabefreundlichen Versuchsdurchlauf.</param>
/// <param name="Bereich">Fachbereich des Versuchspunkts.</param>
/// <param name="Status">Aktuelle lokale Bewertung des Versuchspunkts.</param>
/// <param name="Nachweis">Mindestens benötigter Ergebnisnachweis für den Versuchspunkt.</param>
/// <param name="Freigabe">Was den Punkt eher blockiert oder vorbereitet.</param>
/// <param name="NaechsteAktion">Nächste konkrete Aktion für den Hardwarezugang.</param>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitungspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
