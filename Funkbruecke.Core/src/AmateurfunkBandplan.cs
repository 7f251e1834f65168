/*
 * Keeps a fixed table of amateur radio frequency ranges in hertz and answers lookups against it: a
 * frequency is matched by a linear first-match search over the table, and the matching range
 * supplies the band name, whether it is VHF/UHF, and a note. The description methods build German
 * user-facing text from that match. A frequency outside every range gets a prompt to check the
 * local band plan.
 */
namespace Funkbruecke.Core.Kern;

public sealed record AmateurfunkFrequenzbereich(
    string Band,
    long StartHz,
    long EndeHz,
    bool IstUkw,
    string Hinweis)
{
    /// <summary>
    /// Both bounds are inclusive, so a band's exact edge frequencies count as inside it.
    /// </summary>
    public bool Enthaelt(long frequenzHz) => frequenzHz >= StartHz && frequenzHz <= EndeHz;
}

public static class AmateurfunkBandplan
{
    /// <summary>
    /// Entries are listed in ascending frequency and do not overlap, so each frequency matches at
    /// most one range. This initializer must stay above UkwBereiche, because static initializers
    /// run in text order and UkwBereiche reads this list.
    /// </summary>
    public static IReadOnlyList<AmateurfunkFrequenzbereich> Bereiche { get; } =
    [
        new("160 m", 1_810_000, 2_000_000, false, "KW-Band"),
        new("80 m", 3_500_000, 3_800_000, false, "KW-Band"),
        new("60 m", 5_351_500, 5_366_500, false, "KW-Sonderbereich"),
        new("40 m", 7_000_000, 7_200_000, false, "KW-Band"),
        new("30 m", 10_100_000, 10_150_000, false, "KW-Band"),
        new("20 m", 14_000_000, 14_350_000, false, "KW-Band"),
        new("17 m", 18_068_000, 18_168_000, false, "KW-Band"),
        new("15 m", 21_000_000, 21_450_000, false, "KW-Band"),
        new("12 m", 24_890_000, 24_990_000, false, "KW-Band"),
        new("10 m", 28_000_000, 29_700_000, false, "KW-Band"),
        new("6 m", 50_000_000, 52_000_000, true, "UKW/VHF-Band"),
        new("4 m", 70_150_000, 70_210_000, true, "UKW/VHF-Sonderbereich"),
        new("2 m", 144_000_000, 146_000_000, true, "UKW/VHF-Band"),
        new("70 cm", 430_000_000, 440_000_000, true, "UKW/UHF-Band"),
    ];

    /// <summary>
    /// Filtered once when the class is initialized into a fixed array, so it holds the 6 m, 4 m, 2
    /// m and 70 cm entries.
    /// </summary>
    public static IReadOnlyList<AmateurfunkFrequenzbereich> UkwBereiche { get; } = Bereiche.Where(bereich => bereich.IstUkw).ToArray();

    public static bool IstAmateurfunkFrequenz(long frequenzHz) => FindeBereich(frequenzHz) is not null;

    public static AmateurfunkFrequenzbereich? FindeBereich(long frequenzHz) =>
        Bereiche.FirstOrDefault(bereich => bereich.Enthaelt(frequenzHz));

    public static string BeschreibeFrequenz(long frequenzHz)
    {
        var bereich = FindeBereich(frequenzHz);
        // For example, 145_500_000 Hz yields "2 m UKW: UKW/VHF-Band." followed by the 2 m data
        // hint. The range is looked up a second time inside BeschreibeDatenbetriebHinweis.
        return bereich is null
            ? "außerhalb der hinterlegten Amateurfunkbereiche"
            : $"{bereich.Band} {(bereich.IstUkw ? "UKW" : "KW")}: {bereich.Hinweis}. {BeschreibeDatenbetriebHinweis(frequenzHz)}";
    }

    public static string BeschreibeDatenbetriebHinweis(long frequenzHz)
    {
        var bereich = FindeBereich(frequenzHz);
        if (bereich is null)
        {
            return "Vor TX lokalen Bandplan prüfen.";
        }

        if (!bereich.IstUkw)
        {
            return "Für KW-Datenbetrieb SSB-Profil, Bandplan und belegte Frequenz prüfen.";
        }

        // The cases compare against the Band strings in the table, so renaming a band there
        // silently sends it to the default text. The default is only reached by a VHF/UHF band
        // added without its own case.
        return bereich.Band switch
        {
            "6 m" => "Für UKW-Datenbetrieb FM-Profil, lokale Bandbelegung und regionale Regeln prüfen.",
            "4 m" => "4 m ist ein Sonderbereich: regionale Freigabe, Bandplan und schmale Aussendungen besonders prüfen.",
            "2 m" => "Für 2 m lokale Daten-/Simplexbereiche, Relaisabstand und belegte Kanäle prüfen.",
            "70 cm" => "Für 70 cm lokale Daten-/Simplexbereiche, Relaisabstand und belegte Kanäle prüfen.",
            _ => "Für UKW-Datenbetrieb lokalen Bandplan und belegte Kanäle prüfen.",
        };
    }
}
