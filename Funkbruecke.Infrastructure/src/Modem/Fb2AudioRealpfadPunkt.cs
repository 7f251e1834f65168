namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// One check point of the audio real-path acceptance.
/// </summary>
public sealed record Fb2AudioRealpfadPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
