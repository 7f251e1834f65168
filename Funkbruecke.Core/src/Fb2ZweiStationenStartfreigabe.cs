/*
 * Declares immutable records for a two-station start check: one holds each station's reported
 * state, and two carry a verdict with status text, detail, next action and open points.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares OffenePunkte by list reference, not contents, so two otherwise equal
/// instances differ unless they share one list.
/// </summary>
public sealed record Fb2ZweiStationenStartfreigabe(
    bool StartFreigegeben,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<string> OffenePunkte);

/// <summary>
/// Per-station values come in A/B pairs, and the last two flags cover both stations at once.
/// </summary>
public sealed record Fb2ZweiStationenPraxisstartLage(
    string VersionStationA,
    string VersionStationB,
    string FrequenzStationA,
    string FrequenzStationB,
    string ProfilStationA,
    string ProfilStationB,
    string ModusStationA,
    string ModusStationB,
    bool StationAAuftragInWarteschlange,
    int StationAAuftragsAnzahl,
    bool StationBAutoOkBereit,
    bool StationAKeineManuellePtt,
    bool StationBKeineManuellePtt,
    Fb2DirektPraxisstartStufe StationAPraxisstartStufe,
    Fb2DirektPraxisstartStufe StationBPraxisstartStufe,
    bool RxBeiderStationenAktiv,
    bool KanalwacheBeiderStationenAktiv);

public sealed record Fb2ZweiStationenPraxisstartBewertung(
    bool IstBereit,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<string> OffenePunkte);
