/*
 * Declares two immutable positional records that only carry data: a numbered checkpoint with text
 * fields, and a coupling summary with readiness flags, sample and symbol counts, a quality
 * percentage, a 16-bit checksum and a list of points.
 */
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// No field is validated, so empty text or any number passes through as given.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefaktpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);

/// <summary>
/// Record equality compares Punkte by list reference, not element by element.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung(
    string Status,
    bool CaptureRxBereit,
    bool Fb2RahmenAusCaptureErkannt,
    bool NurCaptureDiagnose,
    bool ProduktiverFb2TxWeiterGesperrt,
    string CaptureKennung,
    string RxKennung,
    int ErfassteSamples,
    int Symboltreffer,
    int Symbolabweichungen,
    double CaptureQualitaetProzent,
    ushort RxPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Kopplungszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplungspunkt> Punkte);
