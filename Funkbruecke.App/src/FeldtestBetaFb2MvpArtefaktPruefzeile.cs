/*
 * View-model row with four display strings for one artifact check, built directly or from a
 * storage-layer row.
 */
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFb2MvpArtefaktPruefzeile(
    string Pruefpunkt,
    string Erwartet,
    string Gelesen,
    string Bewertung)
{
    /// <summary>
    /// Copies the four fields across unchanged, with no formatting or checks.
    /// </summary>
    public FeldtestBetaFb2MvpArtefaktPruefzeile(Fb2MvpArtefaktPruefzeile zeile)
        : this(zeile.Pruefpunkt, zeile.Erwartet, zeile.Gelesen, zeile.Bewertung)
    {
    }
}
