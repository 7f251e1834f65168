namespace Funkbruecke.Core.Kern;

/// <summary>Einzelpunkt einer Bericht-Pruefung mit Status und naechster Aktion.</summary>
public sealed record FunkbrueckeFeldtestBerichtPruefpunkt(
    string Bereich,
    string Status,
    string Hinweis,
    string NaechsteAktion)
{
}
