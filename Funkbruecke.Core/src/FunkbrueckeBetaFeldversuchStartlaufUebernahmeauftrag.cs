namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zusammenfassung eines Startlaufs im Kern. Der Auftrag macht sichtbar, ob er bereit ist
/// und welche Startlaufaufgabe zuerst übernommen werden muss. Er repariert keine fehlenden
/// Rückmeldungen.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufUebernahmeauftrag(
    DateTimeOffset ErstelltAm,
    string Status,
    bool AuftragBereit,
    int AnzahlAufgaben,
    int BlockierendeAufgaben,
    string Kurzfassung,
    string Auftragszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufUebernahmeaufgabe> Aufgaben);
