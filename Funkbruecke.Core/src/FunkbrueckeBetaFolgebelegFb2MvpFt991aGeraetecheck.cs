/*
 * Declares two immutable positional records that only carry values: a device-check result made of
 * flags, counts, texts and check points, and a numbered dry-run point.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Nothing here ties the counts or ready flags to Punkte, so callers must keep them consistent.
/// Equality compares Punkte by list reference.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck(
    string Status,
    bool GeraetecheckBereit,
    bool AudioAusgangBereit,
    bool AudioEingangBereit,
    bool CatLesbar,
    bool PttAus,
    bool HfGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string AudioAusgang,
    string AudioEingang,
    string CatStatus,
    string CheckKennung,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Checkzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheckpunkt> Punkte);

/// <summary>
/// Nummer is not checked for range or uniqueness.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlaufpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze,
    string NaechsteAktion);
