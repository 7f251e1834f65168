/*
 * Turns check points and steps from the core beta field-trial evaluation into flat rows of strings
 * that a view can show as tables, one record type per table. Each record has a positional
 * constructor plus a second constructor that copies the matching fields from its core object, so
 * the core types stay out of the view layer.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFeldversuchsStartfreigabeZeile(
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion)
{
    /// <summary>
    /// Copies the five values of the check point unchanged. A null check point throws when its
    /// first property is read.
    /// </summary>
    public FeldtestBetaFeldversuchsStartfreigabeZeile(FunkbrueckeBetaFeldversuchsStartfreigabePruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.Erwartung,
            pruefpunkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaFeldversuchsAblaufZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Bezug,
    string NaechsteAktion)
{
    /// <summary>
    /// Formats the step number with at least two digits, so 3 becomes "03" and 12 stays "12". Text
    /// sorting then matches numeric order up to 99.
    /// </summary>
    public FeldtestBetaFeldversuchsAblaufZeile(FunkbrueckeBetaFeldversuchsAblaufSchritt schritt)
        : this(
            schritt.Nummer.ToString("00"),
            schritt.Bereich,
            schritt.Status,
            schritt.Bezug,
            schritt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaV090StartkandidatZeile(
    string Bereich,
    string Status,
    string Befund,
    string PflichtVorV090,
    string NaechsteAktion)
{
    /// <summary>
    /// Same one-to-one copy, with the mandatory-before-v0.9.0 column taken as is.
    /// </summary>
    public FeldtestBetaV090StartkandidatZeile(FunkbrueckeBetaV090StartkandidatPruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.PflichtVorV090,
            pruefpunkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaPraxisstartZeile(
    string Bereich,
    string Status,
    string Befund,
    string PflichtImFeld,
    string NaechsteAktion)
{
    public FeldtestBetaPraxisstartZeile(FunkbrueckeBetaPraxisstartPruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.PflichtImFeld,
            pruefpunkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaEchterVersuchZeile(
    string Bereich,
    string Status,
    string Befund,
    string PflichtImVersuch,
    string NaechsteAktion)
{
    /// <summary>
    /// Fills the last table the same way, with the column for what the real trial requires.
    /// </summary>
    public FeldtestBetaEchterVersuchZeile(FunkbrueckeBetaEchterVersuchPruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Bereich,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.PflichtImVersuch,
            pruefpunkt.NaechsteAktion)
    {
    }
}
