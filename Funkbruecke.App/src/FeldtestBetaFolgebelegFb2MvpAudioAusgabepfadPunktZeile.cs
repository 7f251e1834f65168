namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-Audioausgabepfad als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpAudioAusgabepfadPunktZeile(string Pruefpunkt);
