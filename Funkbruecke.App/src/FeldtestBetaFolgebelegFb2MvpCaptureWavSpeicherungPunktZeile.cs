namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Stellt reine Captureprüf-WAV-Speicherungslogik-Texte für FB2-MVP-Betaanzeige bereit.
/// Die Klasse speichert keine Audio-Dateien, löscht nichts und greift nicht auf Funk, TETRA, PTT,
/// Serial, Audio-Gerät, GUI, Menü, Messaging, Host-Bus, Docker, systemd, NVR, Secrets oder Dateisystem zu.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungPunktZeile(
    string Pruefpunkt);
