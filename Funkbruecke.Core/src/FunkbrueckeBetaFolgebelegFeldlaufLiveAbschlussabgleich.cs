namespace Funkbruecke.Core.Kern;

/// <summary>
/// Abschlussabgleich fuer den Live-Feldlauf der Folgebelege.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich(
    string Status,
    bool AbschlussBereit,
    bool GespeichertesErgebnisVorhanden,
    int AnzahlPunkte,
    int OffenePunkte,
    int BlockierendePunkte,
    int? MehrstationsFallNummer,
    string ZielMehrstationsfall,
    string PaketId,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlusspruefpunkt> Pruefpunkte);
