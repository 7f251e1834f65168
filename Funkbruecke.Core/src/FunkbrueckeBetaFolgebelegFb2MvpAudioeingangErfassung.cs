/*
 * Immutable record holding one audio input capture result: status and lock flags, capture
 * identity, sample statistics, summary texts and its check points.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Value equality compares Punkte by list reference, not by the points it contains.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung(
    string Status,
    bool CaptureBereit,
    bool AudioEingangAktiv,
    bool EchteSamplesErfasst,
    bool HfPfadGetrennt,
    bool PttGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string CaptureKennung,
    string AudioEingang,
    int ErfassteSamples,
    double AufnahmeSekunden,
    ushort CapturePruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Capturezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassungspunkt> Punkte);
