namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// One check point of the direct MVP QSO acceptance.
/// </summary>
public sealed record Fb2DirektMvpQsoPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
