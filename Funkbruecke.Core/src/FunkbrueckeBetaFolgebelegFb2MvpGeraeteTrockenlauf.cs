/*
 * Immutable snapshot of a dry run: status text, nine flags, two counts and its point entries.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Punkte by list reference, not by its entries.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf(
    string Status,
    bool TrockenlaufBereit,
    bool Ft991aAlsAudiogeraet,
    bool LokaleAudioausgabeErledigt,
    bool CaptureWavErledigt,
    bool RxAuswertungErledigt,
    bool SollIstErledigt,
    bool PttGesperrt,
    bool HfGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string TrockenlaufKennung,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Trockenlaufzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlaufpunkt> Punkte);
