/*
 * Immutable display row for one report section, with a constructor that copies the five text
 * fields of a core section object unchanged.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBerichtAbschnittZeile(
    string Titel,
    string Status,
    string Inhalt,
    string Nachweis,
    string NaechsteAktion)
{
    public FeldtestBerichtAbschnittZeile(
        Funkbruecke.Core.Kern.FunkbrueckeFeldtestBerichtAbschnitt abschnitt)
        : this(
            abschnitt.Titel,
            abschnitt.Status,
            abschnitt.Inhalt,
            abschnitt.Nachweis,
            abschnitt.NaechsteAktion)
    {
    }
}
