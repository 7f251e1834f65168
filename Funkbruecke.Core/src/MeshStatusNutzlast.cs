using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kompakter Betriebsstatus, den Nachbarn ohne menschliche Nachricht austauschen.
/// </summary>
public sealed record MeshStatusNutzlast(
    [property: JsonPropertyName("r")]
    string Rufzeichen,
    [property: JsonPropertyName("u")]
    long ErzeugtUnix,
    [property: JsonPropertyName("g")]
    int GueltigSekunden,
    [property: JsonPropertyName("s")]
    int Sequenz,
    [property: JsonPropertyName("n")]
    IReadOnlyList<MeshStatusNachbar> Nachbarn,
    [property: JsonPropertyName("e")]
    IReadOnlyList<MeshStatusErreichbarkeitKurz> Erreichbarkeiten,
    [property: JsonPropertyName("p"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    MeshStationsProfilKurzpaket? Profil = null,
    [property: JsonPropertyName("v"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    string? SoftwareVersion = null,
    [property: JsonPropertyName("l"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    IReadOnlyList<MeshStatusTopologieLink>? TopologieLinks = null);
