using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The property: target attaches each JsonPropertyName to the generated property, so
/// System.Text.Json uses the keys station, stationen and links.
/// </summary>
public sealed record Fb2lWebHeartbeat(
    [property: JsonPropertyName("station")]
    Fb2lWebStation Station,
    [property: JsonPropertyName("stationen")]
    IReadOnlyList<Fb2lWebStation> Stationen,
    [property: JsonPropertyName("links")]
    IReadOnlyList<Fb2lWebLink> Links);

/// <summary>
/// The last four parameters have defaults, so callers can omit them and get 0 or an empty string.
/// </summary>
public sealed record Fb2lWebAppLage(
    bool AudioRxAktiv,
    bool Fb2DauerRxAktiv,
    bool TxAktiv,
    bool PttAktiv,
    int WarteschlangeAuftraege,
    string Status,
    int Fb2BereitPunkte = 0,
    int Fb2BereitGesamt = 0,
    string Fb2BereitStatus = "",
    string Fb2OffenerPunkt = "");

public sealed record Fb2lWebHeartbeatPruefpunkt(
    string Bereich,
    bool Ok,
    string Status,
    string Detail,
    string NaechsteAktion);

/// <summary>
/// Record equality compares Punkte by reference, so two results with equal content but separate
/// lists are unequal.
/// </summary>
public sealed record Fb2lWebHeartbeatPruefungErgebnis(
    bool DarfSenden,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2lWebHeartbeatPruefpunkt> Punkte);
