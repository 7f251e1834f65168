namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Stellt reine Geräte-Trockenlauf-Texte für FB2-MVP-Betaanzeige bereit.
/// Die Klasse versucht kein echtes TX, keine PTT-Aktivierung und keinen FT-991A-Zugriff.
/// Sie nutzt weder Shell, SSH, HostBus, Docker, systemd noch Dateisystem direkt.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufPunktZeile(
    string Pruefpunkt);
