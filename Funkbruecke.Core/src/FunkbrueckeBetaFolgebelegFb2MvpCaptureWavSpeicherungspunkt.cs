/*
 * Immutable record of one numbered check point for saving a capture as WAV.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherungspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Grenze,
    string NaechsteAktion);
