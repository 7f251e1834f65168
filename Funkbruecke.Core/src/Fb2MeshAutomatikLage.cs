/*
 * Immutable positional record grouping station, target, payload, links, measurements, field
 * evidence, profile, status flags, time and sequence number into one input value.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// RestHops is 6 unless passed. The IEnumerable members keep the caller's sequence, so lazy ones
/// re-run on each enumeration.
/// </summary>
public sealed record Fb2MeshAutomatikLage(
    string EigeneStation,
    string EndzielRufzeichen,
    string Nutzlast,
    string NutzlastArt,
    IEnumerable<MeshLink> Links,
    IEnumerable<Fb2LinkModusMessung> Messungen,
    IEnumerable<Fb2Feldnachweis> Feldnachweise,
    Fb2Betriebsprofil Betriebsprofil,
    bool BedienfreigabeAktiv,
    bool KanalFreiPruefungAktiv,
    bool Fb1HorchfensterAktiv,
    bool SendesicherheitOk,
    bool PttAktiv,
    bool SendemotorLaeuft,
    DateTimeOffset Jetzt,
    ushort Sequenznummer,
    int RestHops = 6);
