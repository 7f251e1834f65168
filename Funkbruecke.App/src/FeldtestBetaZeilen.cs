/*
 * Four records turn core objects from Funkbruecke.Core.Kern into flat rows whose fields are all
 * strings: checklist points for the start run, open field-test tasks, export-package check points
 * and trial-run steps. Each record has a second constructor that takes the core object and
 * forwards its values to the primary constructor. Numbers are padded to two digits, yes/no flags
 * become fixed German labels, and every other value is copied as it is.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFeldversuchStartlaufChecklistenpunktZeile(
    string Nummer,
    string Phase,
    string Status,
    string Bedienhandlung,
    string Pflichtnachweis,
    string Abbruchregel,
    string NaechsteAktion,
    string Abhakbereit,
    string Blockierend)
{
    /// <summary>
    /// Nummer uses the "00" format, so 7 becomes "07" and 12 stays "12". True for Abhakbereit gives
    /// "abhakbereit" and false gives "gesperrt". True for Blockierend gives "blockierend" and false
    /// gives "frei".
    /// </summary>
    public FeldtestBetaFeldversuchStartlaufChecklistenpunktZeile(FunkbrueckeBetaFeldversuchStartlaufChecklistenpunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Phase,
            punkt.Status,
            punkt.Bedienhandlung,
            punkt.Pflichtnachweis,
            punkt.Abbruchregel,
            punkt.NaechsteAktion,
            punkt.Abhakbereit ? "abhakbereit" : "gesperrt",
            punkt.Blockierend ? "blockierend" : "frei")
    {
    }
}

public sealed record FeldtestBetaOffeneFeldtestdatenZeile(
    string Kategorie,
    string Station,
    string Phase,
    string Pflichtnachweis,
    string Status,
    string Quelle,
    string NaechsteAktion,
    string Prioritaetsbegruendung)
{
    /// <summary>
    /// Every field is copied one to one, with no formatting or label mapping.
    /// </summary>
    public FeldtestBetaOffeneFeldtestdatenZeile(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
        : this(
            aufgabe.Kategorie,
            aufgabe.Station,
            aufgabe.Phase,
            aufgabe.Pflichtnachweis,
            aufgabe.Status,
            aufgabe.Quelle,
            aufgabe.NaechsteAktion,
            aufgabe.Prioritaetsbegruendung)
    {
    }
}

public sealed record FeldtestBetaExportpaketPruefungZeile(
    string Datei,
    string Status,
    string Befund,
    string Pflicht,
    string NaechsteAktion)
{
    /// <summary>
    /// The check point's five values are copied one to one.
    /// </summary>
    public FeldtestBetaExportpaketPruefungZeile(FunkbrueckeBetaExportpaketPruefpunkt pruefpunkt)
        : this(
            pruefpunkt.Datei,
            pruefpunkt.Status,
            pruefpunkt.Befund,
            pruefpunkt.Pflicht,
            pruefpunkt.NaechsteAktion)
    {
    }
}

public sealed record FeldtestBetaProbelaufZeile(
    string Nummer,
    string Phase,
    string Rolle,
    string Aktion,
    string Erwartung,
    string Status,
    string NaechsteAktion)
{
    /// <summary>
    /// The step number is padded the same way as the checklist number, so 3 becomes "03".
    /// </summary>
    public FeldtestBetaProbelaufZeile(FunkbrueckeBetaProbelaufSchritt schritt)
        : this(
            schritt.Nummer.ToString("00"),
            schritt.Phase,
            schritt.Rolle,
            schritt.Aktion,
            schritt.Erwartung,
            schritt.Status,
            schritt.NaechsteAktion)
    {
    }
}
