/*
 * Immutable display row for one report attachment, copying name, status, path and hint from a core
 * attachment object.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBerichtAnlageZeile(
    string Name,
    string Status,
    string Pfad,
    string Hinweis)
{
    public FeldtestBerichtAnlageZeile(
        Funkbruecke.Core.Kern.FunkbrueckeFeldtestBerichtAnlage anlage)
        : this(
            anlage.Name,
            anlage.Status,
            anlage.Pfad,
            anlage.Hinweis)
    {
    }
}
