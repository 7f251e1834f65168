using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Einzelner Punkt der Sendefreigabe im Folgelauf-Start-Vorbereitungsbeleg.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabepunkt(
    [property: JsonPropertyName("nummer")] int Nummer,
    [property: JsonPropertyName("bereich")] string Bereich,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("freigaberegel")] string Freigaberegel,
    [property: JsonPropertyName("pflichtnachweis")] string Pflichtnachweis,
    [property: JsonPropertyName("naechste_aktion")] string NaechsteAktion,
    [property: JsonPropertyName("blockierend")] bool Blockierend);

/// <summary>
/// Lesbarer Beleg für den Sendefreigabe-Meilenstein im Folgelauf-Start-Vorbereitungsbeleg.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe(
    [property: JsonPropertyName("erstellt_am")] DateTimeOffset ErstelltAm,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("freigabe_bereit")] bool FreigabeBereit,
    [property: JsonPropertyName("anzahl_punkte")] int AnzahlPunkte,
    [property: JsonPropertyName("blockierende_punkte")] int BlockierendePunkte,
    [property: JsonPropertyName("kurzfassung")] string Kurzfassung,
    [property: JsonPropertyName("freigabezeile")] string Freigabezeile,
    [property: JsonPropertyName("naechste_aktion")] string NaechsteAktion,
    [property: JsonPropertyName("punkte")] IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabepunkt> Punkte);
