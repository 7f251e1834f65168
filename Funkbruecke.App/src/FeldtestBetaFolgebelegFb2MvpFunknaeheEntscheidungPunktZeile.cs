namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Stellt reine FB2-MVP-Funknähe-Entscheidungstexte für FB2-MVP-Betaanzeige bereit.
/// Die Klasse führt keine TETRA-Aktivierung, keinen Kommunikationsversuch und keinen Funksprech-Test aus.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungPunktZeile(
    string Pruefpunkt);
