/*
 * Three records hold a live RX/TX assessment: the situation as nine yes/no flags, then an overall
 * result (coupled flag, status, detail, next action) made of numbered check points, each with
 * area, status, evidence and next action.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2AppRxTxLiveLage(
    bool AudioRxAktiv,
    bool KanalwaechterAktiv,
    bool Fb2DauerRxAktiv,
    bool WarteschlangeHatFaelligenFb2Auftrag,
    bool SendemotorAutomatikAktivOderGeplant,
    bool PttAktiv,
    bool LetzterTxFb2RahmenVorhanden,
    bool LetzterRxRueckmeldungVorhanden,
    bool RxNachTxWiederAktiv);

public sealed record Fb2AppRxTxLiveBewertung(
    bool IstGekoppelt,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2AppRxTxLivePunkt> Punkte);

public sealed record Fb2AppRxTxLivePunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
