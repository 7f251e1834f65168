namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-Startprotokoll-Kopplung als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2StartprotokollKopplungPunktZeile(string Pruefpunkt);
