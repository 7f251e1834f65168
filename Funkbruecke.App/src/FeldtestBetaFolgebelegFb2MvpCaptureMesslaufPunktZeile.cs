namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-Capture-Messlauf als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpCaptureMesslaufPunktZeile(string Pruefpunkt);
