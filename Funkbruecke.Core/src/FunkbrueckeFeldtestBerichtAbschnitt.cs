namespace Funkbruecke.Core.Kern;

/// <summary>Menschlesbarer Abschnitt eines Feldtest-Berichts.</summary>
public sealed record FunkbrueckeFeldtestBerichtAbschnitt(
    string Titel,
    string Status,
    string Inhalt,
    string Nachweis,
    string NaechsteAktion)
{
}
