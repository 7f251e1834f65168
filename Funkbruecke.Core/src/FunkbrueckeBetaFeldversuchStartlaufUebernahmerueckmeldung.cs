namespace Funkbruecke.Core.Kern;

/// <summary>
/// Fasst die nach der Pruefprotokoll-Uebernahme konsolidiert bereitstehende
/// Rueckmeldeseite in einem lokalen Manager-Aktenstueck zusammen.
/// </summary>
/// <param name="ErstelltAm">Zeitstempel der lokalen Uebernahmerueckmeldung.</param>
/// <param name="Status">Status der Rueckmeldung.</param>
/// <param name="RueckmeldungBereit">Laesst erkennen, ob die Rueckmeldung lokal
/// gesichert bereitsteht.</param>
/// <param name="AnzahlPunkte">Anzahl der Rueckmeldepunkte.</param>
/// <param name="BlockierendePunkte">Anzahl noch blockierender Rueckmeldepunkte.</param>
/// <param name="Kurzfassung">Kurzfassung der Rueckmeldung.</param>
/// <param name="Rueckmeldezeile">Rueckmeldezeile fuer den Manager.</param>
/// <param name="NaechsteAktion">Naechste lokale Aktion.</param>
/// <param name="Punkte">Rueckmeldepunkte ohne Rechtsaussage.</param>
public sealed record FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldung(
    DateTimeOffset ErstelltAm,
    string Status,
    bool RueckmeldungBereit,
    int AnzahlPunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Rueckmeldezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldepunkt> Punkte);
