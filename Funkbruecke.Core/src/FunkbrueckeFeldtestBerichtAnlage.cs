namespace Funkbruecke.Core.Kern;

/// <summary>Datei- oder Linkanlage eines Feldtest-Berichts.</summary>
public sealed record FunkbrueckeFeldtestBerichtAnlage(
    string Name,
    string Status,
    string Pfad,
    string Hinweis)
{
}
