/*
 * Declares two immutable positional records that only carry data: one bundles flags, two counts,
 * text lines and a read-only list of points; the other holds one numbered stage and its texts.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Punkte by list reference, not item by item.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrung(
    string Status,
    bool TestlaufBedienbar,
    bool ArtefaktVorhanden,
    bool SollIstBilanzBereit,
    bool WiedergabeWeiterGesperrt,
    bool PttGesperrt,
    bool ExportNachweisVorhanden,
    int Handgriffe,
    int BlockierendePunkte,
    string Kurzfassung,
    string Fuehrungszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpTestlaufFuehrungspunkt> Punkte);

public sealed record FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsstufe(
    int Nummer,
    string Stufe,
    string Status,
    string Ziel,
    string Sicherheitsgrenze,
    string NaechsteAktion);
