using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Der produktive Sendemotor: ein echter Lauf über
/// Transite, Audio-Plan, 8FSK mit Nutzbytes, S3-Gerätesprache, CAT und
/// Audio-I/O — mit Empfangsfläche, ACK-Warten, Wiedersenden und Abbruch.
/// </summary>
public sealed record Fb2ProduktiverSendemotorAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2DirektAutomatikAudioQsoErgebnis Lauf,
    Fb2TxRxZustandsmaschinenAbnahme TxRx,
    Fb2AudioIoPfadAbnahme AudioIo,
    IReadOnlyList<Fb2ProduktiverSendemotorPunkt> Punkte);

/// <summary>
/// Ein Prüfpunkt des produktiven Empfangspfads.
/// </summary>
public sealed record Fb2ProduktiverRxPfadPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// Acceptance result for the productive receive path. It carries the
/// pass verdict with status, detail and next step, the run it was judged on, and its individual
/// check points. Unlike the transmit engine result, it holds no TX/RX state machine or audio I/O
/// results of its own.
/// </summary>
public sealed record Fb2ProduktiverRxPfadAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2DirektAutomatikAudioQsoErgebnis Lauf,
    IReadOnlyList<Fb2ProduktiverRxPfadPunkt> Punkte);

/// <summary>
/// Ein Prüfpunkt der logischen Sendepaket-Aushandlung.
/// </summary>
public sealed record Fb2AushandlungNutzpaketPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
