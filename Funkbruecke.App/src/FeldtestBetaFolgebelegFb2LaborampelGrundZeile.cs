namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Kompakte UI-Zeile fuer einen read-only externen FB2-LoRa-Ampelgrund.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2LaborampelGrundZeile(string Grund);
