namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-Geräteprüfung-Vorbereitung als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungPunktZeile(string Pruefpunkt);
