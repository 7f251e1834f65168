/*
 * Two immutable records carry readiness data: a numbered diagnostic entry, and a summary holding
 * flags, counts, a quality percentage, text lines and a read-only list of points.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2MvpTestlaufDiagnosepunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Wirkung,
    string NaechsteAktion);

/// <summary>
/// Record equality compares Punkte through the list's own Equals rather than element by element, so
/// two separate List instances with equal contents make otherwise identical summaries unequal.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampel(
    string Status,
    string Ampelfarbe,
    bool LokalLauffaehig,
    bool EingeschraenktLauffaehig,
    bool ProduktiverFb2TxFreigegeben,
    bool PttGesperrt,
    bool NurLokalerMvpNachweis,
    string RxErkennungsKennung,
    double ErkennungsQualitaetProzent,
    int OffenePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Ampelzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampelpunkt> Punkte);
