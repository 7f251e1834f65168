namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Ein Prüfpunkt des produktiven Sendemotors (Punkt 6).
/// </summary>
public sealed record Fb2ProduktiverSendemotorPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
