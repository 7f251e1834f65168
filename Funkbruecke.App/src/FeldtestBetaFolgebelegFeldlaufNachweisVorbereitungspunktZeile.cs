/*
 * Three records each turn one core object into a flat row of eight strings for the view-model
 * layer. Each record keeps its positional constructor for direct values. It adds a constructor
 * that copies every field of its core counterpart in declaration order, and only the number is
 * reformatted.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFeldlaufNachweisVorbereitungspunktZeile(
    string Nummer,
    string Abschnitt,
    string Status,
    string ZielMehrstationsfall,
    string ZielEingabefeld,
    string VorbereiteterText,
    string Nachweisquelle,
    string NaechsteAktion)
{
    /// <summary>
    /// The "00" format pads Nummer to at least two digits, so 7 becomes "07" while 123 stays "123".
    /// A null punkt throws as soon as its members are read.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufNachweisVorbereitungspunktZeile(FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Abschnitt,
            punkt.Status,
            punkt.ZielMehrstationsfall,
            punkt.ZielEingabefeld,
            punkt.VorbereiteterText,
            punkt.Nachweisquelle,
            punkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaFolgebelegFeldlaufNachweisAbgleichspunktZeile(
    string Nummer,
    string Abschnitt,
    string Status,
    string ZielMehrstationsfall,
    string ZielEingabefeld,
    string GefundenerStatus,
    string Abgleichnotiz,
    string NaechsteAktion)
{
    /// <summary>
    /// The mapping and number formatting match the row above. GefundenerStatus and Abgleichnotiz
    /// take the slots where that row holds VorbereiteterText and Nachweisquelle.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufNachweisAbgleichspunktZeile(FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleichspunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Abschnitt,
            punkt.Status,
            punkt.ZielMehrstationsfall,
            punkt.ZielEingabefeld,
            punkt.GefundenerStatus,
            punkt.Abgleichnotiz,
            punkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaFolgebelegFeldlaufStartauftragSchrittZeile(
    string Nummer,
    string Phase,
    string Status,
    string Voraussetzung,
    string Bedienhandlung,
    string Sicherheitsregel,
    string NachweisNachDemLauf,
    string NaechsteAktion)
{
    /// <summary>
    /// A step is copied field for field in the same way, with Nummer again padded to two digits.
    /// The other seven strings pass through unchanged.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufStartauftragSchrittZeile(FunkbrueckeBetaFolgebelegFeldlaufStartauftragSchritt schritt)
        : this(
            schritt.Nummer.ToString("00"),
            schritt.Phase,
            schritt.Status,
            schritt.Voraussetzung,
            schritt.Bedienhandlung,
            schritt.Sicherheitsregel,
            schritt.NachweisNachDemLauf,
            schritt.NaechsteAktion)
    {
    }
}
