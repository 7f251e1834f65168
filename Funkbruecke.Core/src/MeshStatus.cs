using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kompakte Nachbarsicht für den knappen Meshstatus in SYS LOCAL STATUS.
/// </summary>
/// <param name="Rufzeichen">Nachbarrufzeichen.</param>
/// <param name="QualitaetProzent">0-100.</param>
/// <param name="LatenzMs">Letzte gemessene Latenz.</param>
/// <param name="VerlustProzent">Letzter Paketverlust.</param>
/// <param name="VertrauenProzent">0-100.</param>
/// <param name="AlterSekunden">Inhaltsalter dieser Lagesicht.</param>
/// <param name="Modus">Optionaler Link-Modus bzw. Fahrtenkontext.</param>
public sealed record MeshStatusNachbar(
    [property: JsonPropertyName("r")] string Rufzeichen,
    [property: JsonPropertyName("q")] int QualitaetProzent,
    [property: JsonPropertyName("l")] int LatenzMs,
    [property: JsonPropertyName("v")] int VerlustProzent,
    [property: JsonPropertyName("t")] int VertrauenProzent,
    [property: JsonPropertyName("a")] int AlterSekunden,
    [property: JsonPropertyName("m"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Modus = null);

/// <summary>
/// Sehr kurze Erreichbarkeitssicht für ausgewählte Ziele.
/// </summary>
/// <param name="ZielRufzeichen">Zielstation.</param>
/// <param name="NaechsterHop">Nächster bekannter Hop.</param>
/// <param name="HopAnzahl">Bekannte Hopzahl.</param>
/// <param name="LatenzMs">Geschätzte Routenlatenz.</param>
/// <param name="SicherheitProzent">0-100.</param>
public sealed record MeshStatusErreichbarkeitKurz(
    [property: JsonPropertyName("z")] string ZielRufzeichen,
    [property: JsonPropertyName("n")] string NaechsterHop,
    [property: JsonPropertyName("h")] int HopAnzahl,
    [property: JsonPropertyName("l")] int LatenzMs,
    [property: JsonPropertyName("s")] int SicherheitProzent);

/// <summary>
/// Ganz kurze Topologielinksicht für Optionen mit STATUS MESH ... TOPOLOGIE.
/// </summary>
/// <param name="VonRufzeichen">Startknoten des beobachteten oder vermuteten Links.</param>
/// <param name="NachRufzeichen">Zielknoten des beobachteten oder vermuteten Links.</param>
/// <param name="QualitaetProzent">0-100.</param>
/// <param name="LatenzMs">Letzte gemessene Latenz.</param>
/// <param name="VerlustProzent">Letzter Paketverlust.</param>
/// <param name="VertrauenProzent">0-100.</param>
/// <param name="AlterSekunden">Inhaltsalter dieser Lagesicht.</param>
/// <param name="Modus">Optionaler Link-Modus bzw. Fahrtenkontext.</param>
public sealed record MeshStatusTopologieLink(
    [property: JsonPropertyName("f")] string VonRufzeichen,
    [property: JsonPropertyName("t")] string NachRufzeichen,
    [property: JsonPropertyName("q")] int QualitaetProzent,
    [property: JsonPropertyName("l")] int LatenzMs,
    [property: JsonPropertyName("v")] int VerlustProzent,
    [property: JsonPropertyName("r")] int VertrauenProzent,
    [property: JsonPropertyName("a")] int AlterSekunden,
    [property: JsonPropertyName("m"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Modus = null);
