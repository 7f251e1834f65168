/*
 * Immutable positional record bundling routing, payload, mode, frame, airtime and status values.
 * Record equality compares each member, so Pfad counts as equal only when both jobs hold the same
 * list instance.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2MeshAuftrag(
    string PaketId,
    string UrsprungRufzeichen,
    string EndzielRufzeichen,
    string NaechsterHop,
    IReadOnlyList<string> Pfad,
    int RestHops,
    string NutzlastArt,
    string Nutzlast,
    Fb2UebertragungsModus Modus,
    string ModusName,
    ushort Sequenznummer,
    MeshWeiterleitungNutzlast Weiterleitung,
    Fb2Rahmen Rahmen,
    Fb2AirtimeSchaetzung Airtime,
    string Status,
    string Detail);
