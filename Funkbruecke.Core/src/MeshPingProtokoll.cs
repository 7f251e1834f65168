using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Nutzlast für MeshPing: Anfrage (IstAntwort=false) oder Antwort (IstAntwort=true).
/// Die Antwortfelder haben Defaults, damit eine Anfrage ohne sie auskommt.
/// </summary>
public sealed record MeshPingNutzlast(
    string PingId,
    string UrsprungRufzeichen,
    string ZielRufzeichen,
    long AnfrageUnixMs,
    bool IstAntwort = false,
    long AntwortUnixMs = 0,
    string AntwortRufzeichen = "");

/// <summary>
/// Ergebnis einer RTT-Messung per MeshPing.
/// </summary>
public sealed record MeshPingRttErgebnis(string PingId, string ZielRufzeichen, int RttMs, string Meldung);
