/*
 * Defines a compact JSON form of a station profile for mesh packets, mapping each property to a
 * one-letter key.
 */
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// GueltigSekunden defaults to 86400 seconds, which is one day. A null SoftwareVersion is left out
/// of the written JSON.
/// </summary>
public sealed record MeshStationsProfilKurzpaket(
    [property: JsonPropertyName("r")] string Rufzeichen,
    [property: JsonPropertyName("n")] string Name,
    [property: JsonPropertyName("l")] string Locator,
    [property: JsonPropertyName("q")] string StandortQth,
    [property: JsonPropertyName("t")] string Trx,
    [property: JsonPropertyName("a")] string Antenne,
    [property: JsonPropertyName("z")] string Zusatzangaben,
    [property: JsonPropertyName("u")] long AktualisiertUnix,
    [property: JsonPropertyName("g")] int GueltigSekunden = 86400,
    [property: JsonPropertyName("v")]
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)] string? SoftwareVersion = null);
