namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Stellt reine Captureprüf-WAV-RX-Auswertungslogik-Texte für FB2-MVP-Betaanzeige bereit.
/// Die Klasse versucht keine RX, Entschlüsselung, PTT, Serial, Audio-Gerät, GUI, Menü, Messaging, Host-Bus,
/// Docker, systemd, NVR, Secrets, Dateisystem oder erfundene Empfangsfälle anzunehmen.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungPunktZeile(
    string Pruefpunkt);
