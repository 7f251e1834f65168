/*
 * Immutable snapshot of twelve boolean flags describing receive, channel-check, pending-job, QSO,
 * transmit and CAT conditions for the direct automatic flow.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2DirektAutomatikAblaufLage(
    bool AudioEingangAktiv,
    bool DauerRxAktiv,
    bool KanalFreiPruefungAktiv,
    bool FbHorchfensterAktiv,
    bool HatFaelligenAuftrag,
    bool HatAntwortAuftrag,
    bool HatOffenesQso,
    bool HatTimeoutFaelligeWiederholung,
    bool SendemotorLaeuft,
    bool PttAktiv,
    bool CatBeschaeftigt,
    bool AudioAusgangVorhanden);
