namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein Schritt des fiktiven technischen Vorstart-Probelaufs.
/// </summary>
/// <param name="Nummer">Laufende Schrittnummer des Probelaufs</param>
/// <param name="Bereich">Lesbarer technischer Bereich</param>
/// <param name="Status">Statuswort des Schritts</param>
/// <param name="Simulation">Was hier technisch fiktiv durchgearbeitet wird</param>
/// <param name="Erwartung">Erwartetes beobachtbares Ergebnis des Schritts</param>
/// <param name="NaechsteAktion">Nächste empfohlene technische Aktion vor dem echten Start</param>
public sealed record FunkbrueckeBetaTechnikVorstartProbelaufSchritt(
    int Nummer,
    string Bereich,
    string Status,
    string Simulation,
    string Erwartung,
    string NaechsteAktion);
