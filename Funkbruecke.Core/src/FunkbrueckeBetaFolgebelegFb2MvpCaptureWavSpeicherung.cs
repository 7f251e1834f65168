using System.Collections.Generic;
using System.Security.Cryptography;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beta-Folgebeleg FB2-MVP-Capture WAV-Speicherung.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung(
    string Status,
    bool WavSpeicherungBereit,
    bool WavGeschrieben,
    bool WavPruefungGueltig,
    bool WavWiederanalyseMoeglich,
    bool ProduktiverFb2TxWeiterGesperrt,
    string MesslaufKennung,
    string AudioAufnahmeId,
    string WavPfad,
    int SampleAnzahl,
    int AbtastrateHz,
    double DauerSekunden,
    ushort WavPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Speicherzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherungspunkt> Punkte);

/// <summary>Ein geprüfter Schritt der WAV-RX-Auswertung.</summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertungspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze,
    string NaechsteAktion);
