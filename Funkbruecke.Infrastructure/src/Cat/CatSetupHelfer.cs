/*
 * Converts typed frequencies to whole hertz and back to display text, and lists serial port names.
 * Parsing picks a factor from an "mhz" or "khz" substring, otherwise reads the bare digits as
 * hertz, and every path ends in the same range check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace Funkbruecke.Infrastructure.Cat;

public static class CatFrequenzFormatierer
{
    public static long ParseFrequenzHz(string eingabe)
    {
        if (string.IsNullOrWhiteSpace(eingabe))
        {
            throw new FormatException("Bitte eine Frequenz in Hz, kHz oder MHz eingeben.");
        }

        var normalisiert = eingabe.Trim().ToLowerInvariant();
        // MHz is tested before kHz, and the unit is matched case-insensitively anywhere in the
        // text.
        if (normalisiert.Contains("mhz", StringComparison.Ordinal))
        {
            return PruefeBereich(ParseFrequenzMitEinheit(eingabe, 1_000_000), "Die Frequenz muss zwischen 30 kHz und 450 MHz liegen.");
        }

        if (normalisiert.Contains("khz", StringComparison.Ordinal))
        {
            return PruefeBereich(ParseFrequenzMitEinheit(eingabe, 1_000), "Die Frequenz muss zwischen 30 kHz und 450 MHz liegen.");
        }

        // Without a unit, every non-digit is dropped, separators included, so "7.074" reads as
        // 7074 Hz and fails the range check, while "7074000" gives 7 074 000 Hz.
        var digits = new string(eingabe.Where(char.IsDigit).ToArray());
        if (string.IsNullOrWhiteSpace(digits))
        {
            throw new FormatException("Bitte eine Frequenz in Hz, kHz oder MHz eingeben.");
        }

        return PruefeBereich(long.Parse(digits, System.Globalization.CultureInfo.InvariantCulture), "Die Frequenz muss zwischen 30 kHz und 450 MHz liegen.");
    }

    public static string FormatiereHz(long frequenzHz)
    {
        // German grouping puts dots between thousands, so 7074000 becomes "7.074.000 Hz".
        return frequenzHz.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("de-DE")) + " Hz";
    }

    private static long ParseFrequenzMitEinheit(string eingabe, long faktor)
    {
        // Only characters before the first letter count, and a minus sign is discarded, so "7,074
        // MHz" yields "7,074".
        var zahlText = new string(eingabe
            .TakeWhile(zeichen => !char.IsLetter(zeichen))
            .Where(zeichen => char.IsDigit(zeichen) || zeichen is ',' or '.')
            .ToArray());

        if (string.IsNullOrWhiteSpace(zahlText))
        {
            throw new FormatException("Bitte eine Frequenz in Hz, kHz oder MHz eingeben.");
        }

        var normalisiert = NormalisiereDezimalzahl(zahlText);
        var wert = decimal.Parse(normalisiert, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
        // Example: "7,074" normalises to 7.074, which times 1 000 000 gives 7 074 000; rounding
        // away from zero settles fractions of a hertz.
        return (long)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);
    }

    private static string NormalisiereDezimalzahl(string zahlText)
    {
        var bereinigt = zahlText.Trim().Replace(" ", string.Empty, StringComparison.Ordinal);
        var komma = bereinigt.LastIndexOf(',');
        var punkt = bereinigt.LastIndexOf('.');
        // Whichever of comma or dot comes last is the decimal separator, and earlier separators
        // count as grouping, so "1.234,5" becomes "1234.5".
        var dezimaltrennzeichen = Math.Max(komma, punkt);
        if (dezimaltrennzeichen < 0)
        {
            return bereinigt;
        }

        var ganzeZahl = new string(bereinigt[..dezimaltrennzeichen].Where(char.IsDigit).ToArray());
        var nachkommastelle = new string(bereinigt[(dezimaltrennzeichen + 1)..].Where(char.IsDigit).ToArray());
        return $"{ganzeZahl}.{nachkommastelle}";
    }

    private static long PruefeBereich(long frequenz, string fehlermeldung)
    {
        // Both limits are inclusive, so 30 000 and 450 000 000 pass.
        if (frequenz is < 30_000 or > 450_000_000)
        {
            throw new FormatException(fehlermeldung);
        }

        return frequenz;
    }
}

public static class CatPortSuche
{
    public static IReadOnlyList<string> ListePorts()
    {
        // Sorting is ordinal and ignores case, so "COM10" comes before "COM2".
        return SerialPort.GetPortNames().OrderBy(port => port, StringComparer.OrdinalIgnoreCase).ToArray();
    }
}
