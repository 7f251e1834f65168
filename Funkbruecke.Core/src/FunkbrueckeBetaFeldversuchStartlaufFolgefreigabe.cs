namespace Funkbruecke.Core.Kern;

/// <summary>
/// Fasst die nach dem Pruefprotokoll-Archiv und der lokalen Uebernahmerueckmeldung
/// konsolidiert bereitstehende Folgefreigabeseite in einem lokalen
/// Manager-/Admin-/Pruefer-Aktenstueck zusammen.
/// </summary>
/// <param name="ErstelltAm">Zeitstempel der lokalen Folgefreigabe.</param>
/// <param name="Status">Status der Folgefreigabe.</param>
/// <param name="FreigabeBereit">Laesst erkennen, ob die Folgefreigabe lokal
/// gesichert vorbereitet steht.</param>
/// <param name="AnzahlPunkte">Anzahl der Folgefreigabepunkte.</param>
/// <param name="BlockierendePunkte">Anzahl noch blockierender Folgefreigabepunkte.</param>
/// <param name="Kurzfassung">Kurzfassung der Folgefreigabe.</param>
/// <param name="Freigabezeile">Folgefreigabezeile fuer den Manager.</param>
/// <param name="NaechsteAktion">Naechste lokale Aktion.</param>
/// <param name="Punkte">Folgefreigabepunkte ohne Rechtsaussage.</param>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgefreigabe(
    DateTimeOffset ErstelltAm,
    string Status,
    bool FreigabeBereit,
    int AnzahlPunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Freigabezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufFolgefreigabepunkt> Punkte);

/// <summary>
/// Ein einzelner Punkt der konsolidierten Folgefreigabe.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgefreigabepunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Entscheidung,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend);
