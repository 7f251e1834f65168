namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// One check point of the A-B-C mesh practice acceptance.
/// </summary>
public sealed record Fb2MeshAudioPraxisAbnahmePunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
