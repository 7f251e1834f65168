/*
 * Declares two immutable positional records that only carry values: one with a status, several
 * flags, two counts, text lines and a list of points, and one numbered point with five texts.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Pruefpunkte and BlockierendePunkte are plain ints, and nothing here checks them against the
/// count of Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung(
    string Status,
    bool FunknaeheVorbereitet,
    bool VorTxFb1HorchfensterGeplant,
    bool FrequenzFreiRegelAktiv,
    bool GueltigerFb1RahmenBlockiert,
    bool TestleitungErforderlich,
    bool SendeauftragWeiterGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string Startgrenze,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Funknaehezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitungspunkt> Punkte);

/// <summary>
/// Nothing here validates Nummer or the texts.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslaufpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze,
    string NaechsteAktion);
