namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-Audioeingang-Erfassung als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpAudioeingangErfassungPunktZeile(string Pruefpunkt);
