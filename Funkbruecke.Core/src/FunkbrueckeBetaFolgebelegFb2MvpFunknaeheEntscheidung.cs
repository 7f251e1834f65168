/*
 * Holds one immutable decision result: a status, boolean gate flags, decision texts, two point
 * counts and the list of individual decision points.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Punkte through the list object's own Equals, not element by element.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung(
    string Status,
    bool BereitFuerBeaufsichtigtenFunknaeheTest,
    bool TrockenlaufGruen,
    bool FrequenzFreiGeprueft,
    bool Fb1HorchfensterBestaetigt,
    bool KeinGueltigerFb1Rahmen,
    bool TestleitungBestaetigt,
    bool AutomatischeSendefreigabe,
    bool ProduktiverFb2TxWeiterGesperrt,
    string Entscheidung,
    string MatrixKennung,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Entscheidungszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidungspunkt> Punkte);
