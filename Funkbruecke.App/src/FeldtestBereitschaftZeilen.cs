/*
 * Turns core-layer objects about freeze decisions, pre-checks, field-test limits and quick-start
 * steps into records whose fields are all strings. Each record has a primary constructor for
 * direct values and a second one that takes the core object and forwards its fields in order. Enum
 * fields go through a private switch that maps known values to fixed labels, and any other value
 * falls back to the enum's own name.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record ProtokollEinfrierEntscheidungZeile(
    string Bereich,
    string Status,
    string GiltFuer,
    string Begruendung,
    string FeldtestUmgang)
{
    /// <summary>
    /// Only Status is reformatted; the other four text fields are copied as they are.
    /// </summary>
    public ProtokollEinfrierEntscheidungZeile(FunkbrueckeProtokollEinfrierEntscheidung entscheidung)
        : this(
            entscheidung.Bereich,
            FormatiereStatus(entscheidung.Status),
            entscheidung.GiltFuer,
            entscheidung.Begruendung,
            entscheidung.FeldtestUmgang)
    {
    }

    /// <summary>
    /// An undefined cast such as value 7 reaches the discard arm and shows as "7" instead of
    /// throwing.
    /// </summary>
    private static string FormatiereStatus(ProtokollEinfrierEntscheidungStatus status)
    {
        return status switch
        {
            ProtokollEinfrierEntscheidungStatus.Eingefroren => "eingefroren",
            ProtokollEinfrierEntscheidungStatus.Feldtestoffen => "feldtestoffen",
            ProtokollEinfrierEntscheidungStatus.LaborGesperrt => "Labor gesperrt",
            _ => status.ToString(),
        };
    }
}

public sealed record ProtokollFeldtestoffenVorpruefungZeile(
    string Bereich,
    string Status,
    string Ziel,
    string Pflichtnachweis,
    string NaechsteAktion,
    string Beleg)
{
    /// <summary>
    /// Status is already a string on the check point, so every field passes through without
    /// mapping.
    /// </summary>
    public ProtokollFeldtestoffenVorpruefungZeile(FunkbrueckeProtokollFeldtestoffenVorpruefpunkt punkt)
        : this(
            punkt.Bereich,
            punkt.Status,
            punkt.Ziel,
            punkt.Pflichtnachweis,
            punkt.NaechsteAktion,
            punkt.Beleg)
    {
    }
}

public sealed record FeldtestGrenzeZeile(
    string Bereich,
    string Arbeitswert,
    string Grenze,
    string Bewertung,
    string Hinweis)
{
    public FeldtestGrenzeZeile(FunkbrueckeFeldtestGrenze grenze)
        : this(grenze.Bereich, grenze.Arbeitswert, grenze.Grenze, FormatiereBewertung(grenze.Bewertung), grenze.Hinweis)
    {
    }

    /// <summary>
    /// Ok is shown in capitals as "OK"; the other two labels keep the enum spelling.
    /// </summary>
    private static string FormatiereBewertung(FeldtestGrenzenBewertung bewertung)
    {
        return bewertung switch
        {
            FeldtestGrenzenBewertung.Ok => "OK",
            FeldtestGrenzenBewertung.Warnung => "Warnung",
            FeldtestGrenzenBewertung.Sperre => "Sperre",
            _ => bewertung.ToString(),
        };
    }
}

public sealed record FeldtestKurzstartZeile(
    string Nummer,
    string Phase,
    string Ziel,
    string Aktion,
    string ErwartetesErgebnis,
    string Pflicht,
    string Status,
    string Hinweis,
    string NaechsteAktion)
{
    /// <summary>
    /// The step number is padded to at least two digits, so 3 becomes "03" and 12 stays "12";
    /// PflichtVorFunkbetrieb yields "Pflicht" when true and "Feldtest" otherwise.
    /// </summary>
    public FeldtestKurzstartZeile(FunkbrueckeFeldtestKurzstartBewertung bewertung)
        : this(
            bewertung.Schritt.Nummer.ToString("00"),
            bewertung.Schritt.Phase,
            bewertung.Schritt.Ziel,
            bewertung.Schritt.Aktion,
            bewertung.Schritt.ErwartetesErgebnis,
            bewertung.Schritt.PflichtVorFunkbetrieb ? "Pflicht" : "Feldtest",
            FormatiereStatus(bewertung.Status),
            bewertung.Hinweis,
            bewertung.NaechsteAktion)
    {
    }

    /// <summary>
    /// Offen, Bereit and Erledigt get lowercase labels, while Warnung and Sperre keep their
    /// capitalised names.
    /// </summary>
    private static string FormatiereStatus(FeldtestKurzstartStatus status)
    {
        return status switch
        {
            FeldtestKurzstartStatus.Offen => "offen",
            FeldtestKurzstartStatus.Bereit => "bereit",
            FeldtestKurzstartStatus.Warnung => "Warnung",
            FeldtestKurzstartStatus.Sperre => "Sperre",
            FeldtestKurzstartStatus.Erledigt => "erledigt",
            _ => status.ToString(),
        };
    }
}
