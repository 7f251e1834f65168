namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-Geräte-Loopback-Erfassung als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpGeraeteLoopbackErfassungPunktZeile(string Pruefpunkt);
