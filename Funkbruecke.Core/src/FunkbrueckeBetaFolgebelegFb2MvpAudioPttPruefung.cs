/*
 * Declares two immutable records: one summarising a check with status flags, counts, texts and a
 * list of points, and one describing a single numbered point.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Pruefpunkte and BlockierendePunkte are passed in as given and are never computed from Punkte or
/// checked against it.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung(
    string Status,
    bool AudioPttPruefungBereit,
    bool ProduktiverFb2TxWeiterGesperrt,
    bool EinzeltestNurManuell,
    string MvpModus,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Freigabezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefpunkt> Punkte);

/// <summary>
/// Two instances are equal when all six values are equal.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
