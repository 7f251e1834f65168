namespace Funkbruecke.Core.Kern;

/// <summary>
/// Fasst die eingegebenen Seitenzustände der automatischen V-Kette zusammen.
/// </summary>
public sealed record Fb2ZweiStationenAutomatiklage(
    Fb2ZweiStationenFunkversuch Versuch,
    string EigeneRolle,
    bool RxBeiderStationenAktiv,
    bool KanalwacheBeiderStationenAktiv,
    bool StationANurEinWarteschlangenauftrag,
    bool StationBAutoOkUeberWarteschlange,
    bool GeplanterModusSichtbar,
    string GeplanterModus,
    bool RxNachTxAutomatisch,
    bool KeineManuellePtt,
    bool ProtokollOderFeldnachweisBereit);
