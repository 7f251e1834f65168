using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Schaetzt die ungefaehre Funkzeit einer FB2-Uebertragung.
/// Der Wert bezieht sich auf die Rohbitrate; PTT-Zeiten kommen extra.
/// </summary>
public static class Fb2AirtimeSchaetzer
{
    /// <summary>Geschaetzter Rahmenkopf-, Langabsender- und Adressierungsanteil.</summary>
    public const int StandardRahmenOverheadBytes = 24;

    /// <summary>Geschaetzter Preamble- und Sync-Anteil in Bit.</summary>
    public const int StandardPraeambelBits = 96;

    /// <summary>Schaetzt die Sendezeit fuer einen Textinhalt.</summary>
    public static Fb2AirtimeSchaetzung SchaetzeText(
        string text,
        Fb2UebertragungsModus modus,
        int rahmenOverheadBytes = StandardRahmenOverheadBytes,
        int praeambelBits = StandardPraeambelBits)
    {
        // Counts UTF-8 bytes rather than characters, so a non-ASCII character adds 2 to 4 bytes of
        // airtime.
        return SchaetzeNutzdaten(Encoding.UTF8.GetByteCount(text ?? string.Empty), modus, rahmenOverheadBytes, praeambelBits);
    }

    /// <summary>Schaetzt die Sendezeit fuer eine Nutzdatenmenge.</summary>
    public static Fb2AirtimeSchaetzung SchaetzeNutzdaten(
        int nutzdatenBytes,
        Fb2UebertragungsModus modus,
        int rahmenOverheadBytes = StandardRahmenOverheadBytes,
        int praeambelBits = StandardPraeambelBits)
    {
        var definition = Fb2ModusKatalog.Hole(modus);
        nutzdatenBytes = Math.Max(0, nutzdatenBytes);
        // Negative inputs count as 0. Example: 100 payload bytes with 24 overhead bytes and 96
        // preamble bits give 124*8+96 = 1088 bits.
        var totalBits = (Math.Max(0, nutzdatenBytes + Math.Max(0, rahmenOverheadBytes)) * 8) + Math.Max(0, praeambelBits);
        // Floating-point division, so short frames produce fractions of a second instead of being
        // rounded down to 0.
        var sekunden = totalBits / (double)definition.RohbitrateBitProSekunde;
        return new Fb2AirtimeSchaetzung(
            modus,
            definition.AnzeigeName,
            definition.RohbitrateBitProSekunde,
            nutzdatenBytes,
            totalBits,
            sekunden);
    }
}
