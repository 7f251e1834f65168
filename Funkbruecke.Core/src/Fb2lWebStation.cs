/*
 * Positional records carry one station's data and one link's data to and from JSON through
 * System.Text.Json. The JsonPropertyName attributes fix each key, so renaming a C# property leaves
 * the JSON unchanged, while changing an attribute string breaks readers that expect the old key.
 * Being records, both compare by value over all their fields.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The first twelve parameters, Rufzeichen through TtlSekunden, have no default, so every
/// constructor call must supply them. The remaining ten default to false, 0 or an empty string.
/// When System.Text.Json deserializes through this constructor, a JSON object lacking one of those
/// later keys gets that default rather than null.
/// </summary>
public sealed record Fb2lWebStation(
    [property: System.Text.Json.Serialization.JsonPropertyName("rufzeichen")] string Rufzeichen,
    [property: System.Text.Json.Serialization.JsonPropertyName("name")] string Name,
    [property: System.Text.Json.Serialization.JsonPropertyName("locator")] string Locator,
    [property: System.Text.Json.Serialization.JsonPropertyName("qth")] string Qth,
    [property: System.Text.Json.Serialization.JsonPropertyName("trx")] string Trx,
    [property: System.Text.Json.Serialization.JsonPropertyName("antenne")] string Antenne,
    [property: System.Text.Json.Serialization.JsonPropertyName("zusatz")] string Zusatz,
    [property: System.Text.Json.Serialization.JsonPropertyName("softwareVersion")] string SoftwareVersion,
    [property: System.Text.Json.Serialization.JsonPropertyName("maximalModus")] string MaximalModus,
    [property: System.Text.Json.Serialization.JsonPropertyName("frequenz")] string Frequenz,
    [property: System.Text.Json.Serialization.JsonPropertyName("profil")] string Profil,
    [property: System.Text.Json.Serialization.JsonPropertyName("ttlSekunden")] int TtlSekunden,
    [property: System.Text.Json.Serialization.JsonPropertyName("audioRxAktiv")] bool AudioRxAktiv = false,
    [property: System.Text.Json.Serialization.JsonPropertyName("fb2DauerRxAktiv")] bool Fb2DauerRxAktiv = false,
    [property: System.Text.Json.Serialization.JsonPropertyName("txAktiv")] bool TxAktiv = false,
    [property: System.Text.Json.Serialization.JsonPropertyName("pttAktiv")] bool PttAktiv = false,
    [property: System.Text.Json.Serialization.JsonPropertyName("warteschlangeAuftraege")] int WarteschlangeAuftraege = 0,
    [property: System.Text.Json.Serialization.JsonPropertyName("appStatus")] string AppStatus = "",
    [property: System.Text.Json.Serialization.JsonPropertyName("fb2BereitPunkte")] int Fb2BereitPunkte = 0,
    [property: System.Text.Json.Serialization.JsonPropertyName("fb2BereitGesamt")] int Fb2BereitGesamt = 0,
    [property: System.Text.Json.Serialization.JsonPropertyName("fb2BereitStatus")] string Fb2BereitStatus = "",
    [property: System.Text.Json.Serialization.JsonPropertyName("fb2OffenerPunkt")] string Fb2OffenerPunkt = "");

public sealed record Fb2lWebLink(
    [property: System.Text.Json.Serialization.JsonPropertyName("nach")] string Nach,
    [property: System.Text.Json.Serialization.JsonPropertyName("modus")] string Modus,
    [property: System.Text.Json.Serialization.JsonPropertyName("qualitätProzent")] int QualitätProzent,
    [property: System.Text.Json.Serialization.JsonPropertyName("latenzMs")] int LatenzMs,
    [property: System.Text.Json.Serialization.JsonPropertyName("paketverlustProzent")] int PaketverlustProzent,
    [property: System.Text.Json.Serialization.JsonPropertyName("vertrauenProzent")] int VertrauenProzent,
    [property: System.Text.Json.Serialization.JsonPropertyName("von")] string Von = "",
    [property: System.Text.Json.Serialization.JsonPropertyName("rttMs")] int RttMs = 0,
    [property: System.Text.Json.Serialization.JsonPropertyName("alterSekunden")] int AlterSekunden = 0,
    [property: System.Text.Json.Serialization.JsonPropertyName("topologieDelta")] bool TopologieDelta = false);
