/*
 * Immutable records that carry results of Fb2 mesh transmission planning: a recommendation for one
 * hop, a plan pairing two such recommendations, an airtime estimate, and a per-mode performance
 * rating.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Links a route and its next hop to a transmission mode, with raw bit rate, reliability percentage
/// and acknowledgement time in milliseconds.
/// </summary>
public sealed record Fb2HopEmpfehlung(
    MeshRoute Route,
    string NaechsterHop,
    Fb2UebertragungsModus Modus,
    string ModusName,
    int RohbitrateBitProSekunde,
    int ZuverlaessigkeitProzent,
    int AckZeitMs,
    string Meldung);

/// <summary>
/// Holds a primary and a replacement hop recommendation side by side.
/// </summary>
public sealed record Fb2MeshUebertragungsPlan(
    Fb2HopEmpfehlung Primaer,
    Fb2HopEmpfehlung Ersatz,
    string Meldung);

/// <summary>
/// Payload is kept in bytes and the total in bits.
/// </summary>
public sealed record Fb2AirtimeSchaetzung(
    Fb2UebertragungsModus Modus,
    string ModusName,
    int RohbitrateBitProSekunde,
    int NutzdatenBytes,
    int GesamtBits,
    double Sekunden);

/// <summary>
/// Compares one mode's throughput against its required reliability and maximum packet loss.
/// </summary>
public sealed record Fb2ModusLeistungswert(
    Fb2UebertragungsModus Modus,
    string ModusName,
    int BandbreiteHz,
    int RohbitrateBitProSekunde,
    int NutzdatenBytes,
    double AirtimeSekunden,
    double NutzdurchsatzBytesProSekunde,
    int ErforderlicheZuverlaessigkeitProzent,
    int MaximalerPaketverlustProzent,
    bool IstSauberGenug,
    string Bewertung);
