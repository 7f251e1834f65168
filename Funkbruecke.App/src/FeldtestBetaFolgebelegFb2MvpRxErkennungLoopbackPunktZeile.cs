namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Ein Prüfpunkt der FB2-MVP-RX-Erkennung im Loopback als fertiger Anzeigetext.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpRxErkennungLoopbackPunktZeile(string Pruefpunkt);
