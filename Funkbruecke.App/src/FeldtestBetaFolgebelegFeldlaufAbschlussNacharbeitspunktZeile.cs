/*
 * Flattens core feldlauf objects into immutable all-string rows, so each row can be shown without
 * further conversion. Three of the records have a second constructor that copies a core object's
 * fields in order and turns its number into two-digit text. The Nacharbeitspunkt row has no such
 * constructor and must be given its strings directly.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Callers supply all nine strings themselves, including the already formatted number.
/// </summary>
public sealed record FeldtestBetaFolgebelegFeldlaufAbschlussNacharbeitspunktZeile(
    string Nummer,
    string Kategorie,
    string Status,
    string MehrstationsFall,
    string Ziel,
    string Pflichtfeld,
    string Befund,
    string NaechsteAktion,
    string Marker);

public sealed record FeldtestBetaFolgebelegFeldlaufAbschlussprotokollPunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion)
{
    /// <summary>
    /// The format "00" zero-pads to at least two digits: 7 becomes "07", while 123 stays "123".
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufAbschlussprotokollPunktZeile(
        FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokollPunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Bereich,
            punkt.Status,
            punkt.Nachweis,
            punkt.Freigabe,
            punkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaFolgebelegFeldlaufPraxisprotokollSchrittZeile(
    string Nummer,
    string Phase,
    string Status,
    string Bedienziel,
    string Handgriff,
    string Pflichtnachweis,
    string Fehlerreaktion,
    string Kritisch)
{
    /// <summary>
    /// The Kritisch flag becomes text: true gives "kritisch", false gives "bedienbar".
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufPraxisprotokollSchrittZeile(
        FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokollSchritt schritt)
        : this(
            schritt.Nummer.ToString("00"),
            schritt.Phase,
            schritt.Status,
            schritt.Bedienziel,
            schritt.Handgriff,
            schritt.Pflichtnachweis,
            schritt.Fehlerreaktion,
            schritt.Kritisch ? "kritisch" : "bedienbar")
    {
    }
}

public sealed record FeldtestBetaFolgebelegFeldlaufLiveBedienfeldZeile(
    string Nummer,
    string Feld,
    string Status,
    string Wert,
    string Bedienhinweis,
    string Nachweis)
{
    /// <summary>
    /// Copies the field's values unchanged except the number, which is zero-padded like the other
    /// rows.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufLiveBedienfeldZeile(
        FunkbrueckeBetaFolgebelegFeldlaufLiveBedienfeld feld)
        : this(
            feld.Nummer.ToString("00"),
            feld.Feld,
            feld.Status,
            feld.Wert,
            feld.Bedienhinweis,
            feld.Nachweis)
    {
    }
}
