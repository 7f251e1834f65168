/*
 * Byte and int enums for the payload kind in neighbour mode, the MVP mode strategy and the MVP
 * feedback type.
 */
namespace Funkbruecke.Core.Kern;

public enum Fb2NachbarModusNutzdatenArt : byte
{
    Anfrage = 1,
    Antwort = 2,
}

public enum Fb2MvpModusStrategie : byte
{
    Robust = 1,
    Normal = 2,
    Schnell = 3,
}

public enum Fb2MvpRueckmeldungArt : int
{
    Ack = 0,
    Nack = 1,
}
