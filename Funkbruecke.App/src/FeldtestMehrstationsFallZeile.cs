/*
 * Four immutable display rows that flatten objects from Funkbruecke.Core.Kern into strings for
 * lists and tables. Each record has a positional form plus a constructor that takes the matching
 * core object and copies its values across. Only the case row reshapes anything: it formats its
 * number and defines its own list label.
 */
namespace Funkbruecke.App.ViewModels;

/// <summary>
///     Lesbare Zeile eines Mehrstations-Feldtestfalls mit Ergebnis- und Nachweisstatus.
/// </summary>
public sealed record FeldtestMehrstationsFallZeile(
    int FallNummer,
    string Nummer,
    string Name,
    string Stationen,
    string Ablauf,
    string Erfolgskriterium,
    string Nachweis,
    string Fehlerfall,
    string Ergebnisstatus,
    string Nachweisstatus,
    string Gesamtstatus,
    string Kurzfassung,
    string NaechsteAktion)
{
    /// <summary>
    /// Keeps the raw case number as FallNummer, for example for sorting, and also stores a
    /// two-digit text in Nummer. Case 7 becomes "07", while 12 and 123 stay as they are because
    /// "00" only pads.
    /// </summary>
    public FeldtestMehrstationsFallZeile(
        Funkbruecke.Core.Kern.FunkbrueckeMehrstationsFeldtestBewertung bewertung)
        : this(
            bewertung.Fall.Nummer,
            bewertung.Fall.Nummer.ToString("00"),
            bewertung.Fall.Name,
            bewertung.Fall.Stationen,
            bewertung.Fall.Ablauf,
            bewertung.Fall.Erfolgskriterium,
            bewertung.Fall.Nachweis,
            bewertung.Fall.Fehlerfall,
            bewertung.Ergebnisstatus,
            bewertung.Nachweisstatus,
            bewertung.Gesamtstatus,
            bewertung.Kurzfassung,
            bewertung.NaechsteAktion)
    {
    }

    /// <summary>
    /// The label uses the padded Nummer, so case 7 named "Reichweite" shows as "07 · Reichweite".
    /// </summary>
    public override string ToString() => Nummer + " · " + Name;
}

/// <summary>
///     Pflichtpruefung eines Mehrstationslaufs.
/// </summary>
public sealed record FeldtestMehrstationsPflichtfeldZeile(
    string Name,
    string Status,
    string Fundstelle,
    string Erwartung,
    string NaechsteAktion)
{
    /// <summary>
    /// Copies every value unchanged in positional order. A new field on the core entry therefore
    /// needs both a new record parameter and an argument here.
    /// </summary>
    public FeldtestMehrstationsPflichtfeldZeile(
        Funkbruecke.Core.Kern.FunkbrueckeMehrstationsPflichtfeldEintrag eintrag)
        : this(
            eintrag.Name,
            eintrag.Status,
            eintrag.Fundstelle,
            eintrag.Erwartung,
            eintrag.NaechsteAktion)
    {
    }
}

/// <summary>
///     Lesbare Exportquelle je Bereich. Der Zielordner wird nicht angelegt und
///     kein Export-Inhalt liegt dieser Tabelle bei.
/// </summary>
public sealed record FeldtestExportQuelleZeile(
    string Bereich,
    string Status,
    string Nachweis,
    string Detail,
    string NaechsteAktion)
{
    /// <summary>
    /// Passes the source values through as they are, in the same order as the record parameters.
    /// </summary>
    public FeldtestExportQuelleZeile(Funkbruecke.Core.Kern.FunkbrueckeFeldtestExportQuelle quelle)
        : this(
            quelle.Bereich,
            quelle.Status,
            quelle.Nachweis,
            quelle.Detail,
            quelle.NaechsteAktion)
    {
    }
}

/// <summary>
///     Menschliche Pruefschritte übernehmen vorhandene Bereichsstatus. Sie
///     setzen keine Betriebsparameter und führen keine feldbezogene Entscheidung aus.
/// </summary>
public sealed record FeldtestBetaCheckpunktZeile(
    string Bereich,
    string Rolle,
    string Erwartung,
    string Nachweis,
    string Status,
    string NaechsteAktion)
{
    /// <summary>
    /// Takes over Rolle, Status and the other values one to one, without changing or checking them.
    /// </summary>
    public FeldtestBetaCheckpunktZeile(
        Funkbruecke.Core.Kern.FunkbrueckeFeldtestBetaCheckpunkt checkpunkt)
        : this(
            checkpunkt.Bereich,
            checkpunkt.Rolle,
            checkpunkt.Erwartung,
            checkpunkt.Nachweis,
            checkpunkt.Status,
            checkpunkt.NaechsteAktion)
    {
    }
}
