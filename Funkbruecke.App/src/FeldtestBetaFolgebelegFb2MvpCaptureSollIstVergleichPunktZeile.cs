namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Stellt reine Captureprüf-WAV-Soll/Ist-Vergleichslogik-Texte für FB2-MVP-Betaanzeige bereit.
/// Die Klasse führt keine RX, Entschlüsselung, TETRA-Kommunikation, PTT, Serial, Audio-Gerät, GUI, Menü,
/// Messaging, Host-Bus, Docker, systemd, NVR, Secrets, Dateisystem oder erfundene Empfangsfälle aus.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichPunktZeile(
    string Pruefpunkt);
