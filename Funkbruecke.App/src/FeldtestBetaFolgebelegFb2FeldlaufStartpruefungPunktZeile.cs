namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-Feldlauf-Startprüfung als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2FeldlaufStartpruefungPunktZeile(string Pruefpunkt);
