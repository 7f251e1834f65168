namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Stellt reine FT-991A-Geräte-Check-Texte für FB2-MVP-Betaanzeige bereit.
/// Die Klasse öffnet kein COM-Gerät und sendet kein CAT-Kommando.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MvpFt991aGeraetecheckPunktZeile(
    string Pruefpunkt);
