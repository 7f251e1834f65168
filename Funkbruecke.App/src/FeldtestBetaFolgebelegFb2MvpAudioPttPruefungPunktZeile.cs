namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-Audio/PTT-Prüfung als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpAudioPttPruefungPunktZeile(string Pruefpunkt);
