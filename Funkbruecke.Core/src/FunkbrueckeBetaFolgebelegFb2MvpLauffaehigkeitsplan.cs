namespace Funkbruecke.Core.Kern;

/// <summary>
/// Nachgelagerter FB2-/TX-Laufzeitplan für den bestehenden MVP-Freigabekern.
/// Der Plan macht die aktuell vorbereitete Follow-up-Stufe sowie die gesperrten ProdTx-, PTT- und
/// Wiedergabe-Grenzen lesbar, ohne neue Bedienoberflächen, Infrastrukturgrenzen, Kernentscheide
/// oder produktive Stabilitäts-/ProdTx-Freigaben vorwegzunehmen.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsplan(
    string Status,
    bool NaechsteStufeVorbereitet,
    bool WiedergabeWeiterGesperrt,
    bool PttWeiterGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string NaechsteStufe,
    int Stufen,
    int BlockierendePunkte,
    string Kurzfassung,
    string Planzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsstufe> Punkte);
