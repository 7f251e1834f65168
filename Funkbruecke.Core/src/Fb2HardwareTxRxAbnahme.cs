namespace Funkbruecke.Core.Kern;

/// <summary>
/// Eine einzelne sichtbare Prüfzeile für den kompletten Weg Senderschlüsselung ->
/// sendender Audioausgang -> RF-Band -> empfangender Audioeingang -> Empfang ->
/// Automatik-RX.
/// </summary>
public sealed record Fb2HardwareTxRxAbnahmePunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// Aus Hardwarepfad, Paketrahmen und Protokollzeitpunkten abgeleitete Abnahmelage.
/// </summary>
public sealed record Fb2HardwareTxRxAbnahmeLage(
    Ft991aEchterHardwarepfadBewertung Hardwarepfad,
    Fb2Rahmen? GesendeterPaketrahmen,
    Fb2Rahmen? EmpfangenerPaketrahmen,
    Fb2Rahmen? EmpfangeneRueckmeldung,
    bool AudioTxAusgegeben,
    bool PttNurAutomatischGefuehrt,
    bool RxNachTxWiederAktiv,
    DateTimeOffset? TxZeitpunkt,
    DateTimeOffset? RxZeitpunkt);
