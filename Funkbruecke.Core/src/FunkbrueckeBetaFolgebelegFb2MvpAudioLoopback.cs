/*
 * Two positional records form a report: the outer one holds readiness flags, signal parameters,
 * counts and text fields, plus a read-only list of numbered inner entries.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioLoopbackPunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);

/// <summary>
/// Equality compares Punkte by reference, and nothing keeps Pruefpunkte or BlockierendePunkte in
/// line with that list.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback(
    string Status,
    bool LokalerAudiotonBereit,
    bool LoopbackBereit,
    bool ProduktiverFb2TxWeiterGesperrt,
    string MvpModus,
    int SymbolrateBaud,
    int TonOderTraegerAnzahl,
    int SignalbreiteHz,
    int AbtastrateHz,
    double TestdauerSekunden,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Laborzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpAudioLoopbackPunkt> Punkte);
