using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Lesbarer Beleg für den Horchfenster-Meilenstein im Folgelauf-Start-Vorbereitungsbeleg.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg(
    [property: JsonPropertyName("erstellt_am")] DateTimeOffset ErstelltAm,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("beleg_bereit")] bool BelegBereit,
    [property: JsonPropertyName("anzahl_punkte")] int AnzahlPunkte,
    [property: JsonPropertyName("blockierende_punkte")] int BlockierendePunkte,
    [property: JsonPropertyName("kurzfassung")] string Kurzfassung,
    [property: JsonPropertyName("belegzeile")] string Belegzeile,
    [property: JsonPropertyName("naechste_aktion")] string NaechsteAktion,
    [property: JsonPropertyName("punkte")] IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterpunkt> Punkte);
