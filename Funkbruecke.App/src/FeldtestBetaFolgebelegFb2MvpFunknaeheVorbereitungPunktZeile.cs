namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-Funknähe-Vorbereitung als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungPunktZeile(string Pruefpunkt);
