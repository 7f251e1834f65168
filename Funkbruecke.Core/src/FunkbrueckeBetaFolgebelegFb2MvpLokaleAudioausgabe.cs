/*
 * Immutable result of a local audio output: possible and performed flags, lock flags, samples,
 * duration, 16-bit checksum, point counts, texts and per-point entries.
 */
namespace Funkbruecke.Core.Kern;

using System.Collections.Generic;

/// <summary>
/// Record equality compares Punkte by reference, so results with equal but distinct lists differ.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabe(
    string Status,
    bool LokaleAudioausgabeMoeglich,
    bool LokaleAudioausgabeAusgefuehrt,
    bool PttGesperrt,
    bool CatPttGesperrt,
    bool SendemotorGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string AusgabeKennung,
    string AudioAusgang,
    int SampleAnzahl,
    double DauerSekunden,
    ushort AusgabePruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Ausgabezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpLokaleAudioausgabepunkt> Punkte);
