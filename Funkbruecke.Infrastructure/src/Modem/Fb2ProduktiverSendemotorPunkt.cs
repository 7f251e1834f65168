namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Ein Prüfpunkt des produktiven Sendemotors.
/// </summary>
public sealed record Fb2ProduktiverSendemotorPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
