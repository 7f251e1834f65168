/*
 * Mesh records: a forwarded packet with destination, origin, path, remaining hops and validity
 * (default 1800 seconds), and a delivery acknowledgement pointing back to the original packet id.
 */
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

public sealed record MeshWeiterleitungNutzlast(
    string EndzielRufzeichen,
    string UrsprungRufzeichen,
    IReadOnlyList<string> Pfad,
    int RestHops,
    string Nutzlast,
    string PaketId = "",
    long ErzeugtUnix = 0,
    int GueltigSekunden = 1800,
    string NutzlastArt = "Text");

public sealed record MeshZustellbestaetigungNutzlast(
    string OriginalPaketId,
    string UrsprungRufzeichen,
    string ZielRufzeichen,
    string BestaetigerRufzeichen,
    long ZugestelltUnix,
    string Pfad,
    string Meldung);
