/*
 * Copies one FunkbrueckeBetaFunkspurNacharbeit from the core into a flat, immutable row of values.
 * The constructor passes each property in position, so both argument lists must stay in the same
 * order.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFunkspurNacharbeitZeile(
    string Nummer,
    int FallNummer,
    string FallName,
    string Pflichtfeld,
    string Bearbeitungsstatus,
    string Freigabestatus,
    string Fundstelle,
    string Erwartung,
    string NaechsteAktion,
    string ZielEingabefeld,
    string Eingabehinweis,
    string MarkerInArbeit,
    string MarkerErledigt,
    string MarkerAkzeptiert)
{
    /// <summary>
    /// Nummer pads FallNummer to at least two digits, so 7 gives "07" and 123 stays "123". The raw
    /// integer is kept as FallNummer.
    /// </summary>
    public FeldtestBetaFunkspurNacharbeitZeile(Core.Kern.FunkbrueckeBetaFunkspurNacharbeit nacharbeit)
        : this(
            nacharbeit.FallNummer.ToString("00"),
            nacharbeit.FallNummer,
            nacharbeit.FallName,
            nacharbeit.Pflichtfeld,
            nacharbeit.Bearbeitungsstatus,
            nacharbeit.Freigabestatus,
            nacharbeit.Fundstelle,
            nacharbeit.Erwartung,
            nacharbeit.NaechsteAktion,
            nacharbeit.ZielEingabefeld,
            nacharbeit.Eingabehinweis,
            nacharbeit.MarkerInArbeit,
            nacharbeit.MarkerErledigt,
            nacharbeit.MarkerAkzeptiert)
    {
    }
}
