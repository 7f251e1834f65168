/*
 * Immutable record for one numbered check point with its area, status, evidence, release and
 * next-action texts.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplungspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
