/*
 * Declares two immutable positional records: one holds the evaluation result of a WAV receive run,
 * and one holds a single numbered comparison point; neither contains logic.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares every field by value, but Punkte is compared by list reference, not by
/// its items.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung(
    string Status,
    bool WavRxAuswertungBereit,
    bool WavGeladen,
    bool Fb2RahmenErkannt,
    bool NurDiagnose,
    bool ProduktiverFb2TxWeiterGesperrt,
    string AudioAufnahmeId,
    string RxKennung,
    string Modus,
    int Symboltreffer,
    int Symbolabweichungen,
    double QualitaetProzent,
    ushort RxPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Auswertungszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertungspunkt> Punkte);

/// <summary>
/// Nothing here validates Nummer or the texts, so this record itself does not enforce any ordering
/// or uniqueness.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleichspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze,
    string NaechsteAktion);
