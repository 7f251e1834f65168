/*
 * Decodes a 6-, 8- or 10-character Maidenhead locator into the centre of the cell it names,
 * together with that cell's height and width in degrees. The locator is normalised, its characters
 * are checked, and then each character pair narrows a cell that starts as the whole globe.
 */
namespace Funkbruecke.Core.Kern;


/// <summary>
/// Umrechnung von Maidenhead-Locatoren in eine reine Kartenschätzung.
/// </summary>
public static class MaidenheadLocator
{
    /// <summary>
    /// Each entry divides the cell for one character pair: 18 fields, 10 squares, 24 subsquares,
    /// 10, then 24; latitude starts from 180 degrees instead of 360.
    /// </summary>
    private static readonly double[] LaengenTeiler = [18.0, 10.0, 24.0, 10.0, 24.0];
    private static readonly double[] BreitenTeiler = [18.0, 10.0, 24.0, 10.0, 24.0];

    public static bool IstGueltigerLocator(string? locator) => VersuchePositionZuErmitteln(locator, out _);

    public static bool VersuchePositionZuErmitteln(string? locator, out LocatorPosition? position)
    {
        position = null;
        var normalisiert = StationsProfilPruefung.NormalisiereLocator(locator);
        // Four-character locators are rejected, and this guarantees PruefeZeichenfolge can read
        // indexes 0 to 5.
        if (normalisiert.Length is not (6 or 8 or 10)) return false;
        if (!PruefeZeichenfolge(normalisiert)) return false;

        double laenge = -180.0;
        double breite = -90.0;
        double feldLaenge = 360.0;
        double feldBreite = 180.0;
        // For "JO62QM": J and O give 0 and 50, 6 and 2 add 12 and 2, Q and M add 16*(2/24) and
        // 12*(1/24), giving about 13.333 and 52.5 as the south-west corner.
        for (var paar = 0; paar < normalisiert.Length / 2; paar++)
        {
            feldLaenge /= LaengenTeiler[paar];
            feldBreite /= BreitenTeiler[paar];
            var laengenIndex = ZeichenIndex(normalisiert[paar * 2], paar);
            var breitenIndex = ZeichenIndex(normalisiert[(paar * 2) + 1], paar);
            laenge += laengenIndex * feldLaenge;
            breite += breitenIndex * feldBreite;
        }

        var art = normalisiert.Length switch
        {
            6 => "6-stelliges Locator-Gebiet",
            8 => "8-stelliger Locator-Punkt",
            10 => "10-stelliger Locator-Punkt",
            _ => "Locator",
        };
        // The point is the cell centre, so the example yields about 52.521 latitude and 13.375
        // longitude, in a cell 1/24 degree high and 1/12 degree wide.
        position = new LocatorPosition(
            normalisiert,
            normalisiert.Length,
            breite + (feldBreite / 2.0),
            laenge + (feldLaenge / 2.0),
            feldBreite,
            feldLaenge,
            art);
        return true;
    }

    private static bool PruefeZeichenfolge(string locator)
    {
        var buchstabenPaare = locator[0] is >= 'A' and <= 'R' && locator[1] is >= 'A' and <= 'R';
        var ziffern = char.IsDigit(locator[2]) && char.IsDigit(locator[3]);
        var unterfeld = locator[4] is >= 'A' and <= 'X' && locator[5] is >= 'A' and <= 'X';
        if (!buchstabenPaare || !ziffern || !unterfeld) return false;
        if (locator.Length >= 8 && !(char.IsDigit(locator[6]) && char.IsDigit(locator[7]))) return false;
        return locator.Length < 10 || IstBuchstabe(locator[8], 'A', 'X') && IstBuchstabe(locator[9], 'A', 'X');
    }

    /// <summary>
    /// Pairs 0, 2 and 4 are letters counted from 'A'; pairs 1 and 3 are digits counted from '0'.
    /// </summary>
    private static int ZeichenIndex(char zeichen, int paar) => paar is 0 or 2 or 4
        ? zeichen - 'A'
        : zeichen - '0';

    private static bool IstBuchstabe(char zeichen, char unten, char oben) => zeichen >= unten && zeichen <= oben;
}
