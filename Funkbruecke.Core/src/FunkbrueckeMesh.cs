/*
 * Mesh vocabularies: outbox states and payload kinds as string constants, plus enums for packet
 * priority and packet type.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// These states are lowercase text, unlike the capitalized payload kinds below; an equality check
/// with == must match case exactly.
/// </summary>
public static class MeshAusgangskorbStatus
{
    public const string Wartet = "wartet";
    public const string Zugestellt = "zugestellt";
    public const string Fehlgeschlagen = "fehlgeschlagen";
}

public static class MeshNutzlastArt
{
    public const string Text = "Text";
    public const string DateiChunk = "DateiChunk";
    public const string DateiNack = "DateiNack";
    public const string HopBestaetigung = "HopBestaetigung";
    public const string Zustellbestaetigung = "Zustellbestaetigung";
    public const string Fehler = "Fehler";
    public const string Ping = "Ping";
    public const string Pong = "Pong";
}

/// <summary>
/// Numbers rise from Routine 0 to Notfall 3, so a numeric comparison orders priorities in that
/// sequence.
/// </summary>
public enum PaketPrioritaet : int
{
    Routine = 0,
    Wichtig = 1,
    Dringend = 2,
    Notfall = 3,
}

public enum PaketTyp : int
{
    Chat = 0,
    Ack = 1,
    Nack = 2,
    Status = 3,
    Formular = 4,
    DateiChunk = 5,
    Weiterleitung = 6,
    Stationskennung = 7,
}
