namespace Funkbruecke.Core.Kern;

/// <summary>
///     Hardwarebewertung vor Freischaltung des echten Datensendens.
/// </summary>
/// <param name="IstBereit">Ob der nächste Schritt als Hardwarevorbereitung angezeigt werden darf.</param>
/// <param name="Status">Kurzer Status für die Oberfläche.</param>
/// <param name="Detail">Ausführlicher Text zur Bewertung.</param>
/// <param name="NaechsteAktion">Der nächste offene Arbeitsschritt.</param>
/// <param name="OffenePunkte">Die noch offenen Punkte.</param>
/// <param name="Startkette">Reihenfolge der Startpunkte für den Hardware-Sendepfad.</param>
public sealed record Ft991aEchterHardwarepfadBewertung(
    bool IstBereit,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<string> OffenePunkte,
    IReadOnlyList<Ft991aHardwareStartpunkt> Startkette);

/// <summary>
///     Ein einzelner nachvollziehbarer Startpunkt der Hardware-Vorbereitung.
/// </summary>
/// <param name="Nummer">Laufende Kennzahl der Startpunktkette.</param>
/// <param name="Bereich">Technischer Bereich, z. B. Betriebsart oder PTT-Pin.</param>
/// <param name="Status">Sichtbarer Status.</param>
/// <param name="Nachweis">Nachweis für den Status.</param>
/// <param name="NaechsteAktion">Der nächste sichtbare Schritt für diesen Startpunkt.</param>
public sealed record Ft991aHardwareStartpunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
