/*
 * Declares two immutable positional records that only carry data, with no logic. The second
 * records flags, audio metrics, counts and a list of entries, so instances compare by value field
 * by field.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// All six values are set only through the constructor and are not validated here.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabepunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);

/// <summary>
/// Pruefpunkte and BlockierendePunkte are plain values, not computed from Punkte. Record equality
/// compares the Punkte list by reference, not by its contents.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitung(
    string Status,
    bool AusgabeauftragVorbereitet,
    bool PcmPufferBereit,
    bool WiedergabeWeiterGesperrt,
    bool PttGesperrt,
    bool CatPttGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string AusgabeKennung,
    string MvpModus,
    string AudioAusgang,
    string Audioformat,
    int AbtastrateHz,
    int SampleAnzahl,
    double DauerSekunden,
    ushort SamplePruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Ausgabezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungspunkt> Punkte);
