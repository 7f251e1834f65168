namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-Audio-Testausgabe-Vorbereitung als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungPunktZeile(string Pruefpunkt);
