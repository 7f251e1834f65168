namespace Funkbruecke.Core.Kern;

/// <summary>
/// Startfreigabe für den ersten Feldversuch mit Status, Startzeit, Kurzfassung,
/// nächster Aktion, Prüfpunkten und optionalem Technik-Vorstart-Probelauf.
/// Sie ersetzt weder Live-Test oder Abnahme noch behördliche Zulassung.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchsStartfreigabe(
    string Status,
    bool StartFreigegeben,
    string Startzeit,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchsStartfreigabePruefpunkt> Pruefpunkte,
    string TechnikVorstartProbelauf = "");
