/*
 * Immutable view-model row carrying only a single Pruefpunkt string for display.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFb2MvpSamplepufferPunktZeile(string Pruefpunkt);
