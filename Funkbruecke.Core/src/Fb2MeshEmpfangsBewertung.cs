/*
 * Declares two immutable positional records: Fb2MeshEmpfangsLage gathers the inputs around a
 * received Fb2Rahmen, and Fb2MeshEmpfangsBewertung carries the resulting Fb2MeshEmpfangsEntscheid
 * with its optional follow-up objects and status texts.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// DuplikatBekannt defaults to false when omitted; record equality compares the three IEnumerable
/// members by reference, not by contents.
/// </summary>
public sealed record Fb2MeshEmpfangsLage(
    string EigeneStation,
    Fb2Rahmen Rahmen,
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
    ushort NeueSequenznummer,
    bool DuplikatBekannt = false);

/// <summary>
/// HopBestaetigungsAuftrag and HopBestaetigungsEintrag default to null, so a construction with only
/// the first ten arguments still compiles.
/// </summary>
public sealed record Fb2MeshEmpfangsBewertung(
    Fb2MeshEmpfangsEntscheid Entscheid,
    bool Zugestellt,
    bool WeiterleitungsauftragBereit,
    MeshWeiterleitungNutzlast? Weiterleitung,
    Fb2Rahmen? OkRahmen,
    Fb2MeshAuftrag? Auftrag,
    Fb2MeshWarteschlangenEintrag? WarteschlangenEintrag,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2MeshAuftrag? HopBestaetigungsAuftrag = null,
    Fb2MeshWarteschlangenEintrag? HopBestaetigungsEintrag = null);
