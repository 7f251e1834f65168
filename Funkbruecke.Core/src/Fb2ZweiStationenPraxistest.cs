/*
 * Immutable records for a two-station practice test: a situation record that bundles earlier
 * assessments with confirmation flags, a readiness result, and the entries listed in that result.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The nine flags are separate inputs, and nothing here checks them or how they combine.
/// </summary>
public sealed record Fb2ZweiStationenPraxistestLage(
    Fb2ZweiStationenFunkversuch Versuch,
    Fb2ZweiStationenPraxisstartBewertung Praxisstart,
    Ft991aEchterHardwarepfadBewertung Hardwarepfad,
    Fb2ZweiStationenAutomatikablauf Automatikablauf,
    bool TestleitungBestaetigt,
    bool GleicheVersionFrequenzProfilModusBestaetigt,
    bool RxUndKanalwacheBeiderStationenAktiv,
    bool GenauEinNutzauftragStationA,
    bool NurWarteschlangeKeinManuellerTx,
    bool StationBAutoOkBereit,
    bool RxNachTxAutomatisch,
    bool FeldprotokollAktiv,
    bool FeldnachweisNachOkSpeicherbereit);

/// <summary>
/// IstStartbereit is stored on its own and is not derived from Punkte here.
/// </summary>
public sealed record Fb2ZweiStationenPraxistestBereitschaft(
    bool IstStartbereit,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2ZweiStationenPraxistestPunkt> Punkte);

/// <summary>
/// Has the same components as the Praxisblock entry but is a separate type, so one does not convert
/// to the other.
/// </summary>
public sealed record Fb2ZweiStationenPraxistestPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
