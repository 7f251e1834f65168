/*
 * Turns payload bytes, sender, receiver, frame kind, mode and sequence number into a three-part
 * text frame (marker, Base64url header, Base64url payload), and reverses that. Kodiere may
 * compress the payload first. In that case the header carries version 2 and a compression byte,
 * while the stored length and checksum still describe the uncompressed bytes. Dekodiere splits the
 * text, checks the header through DekodiereKopf, decompresses if needed, and verifies length and
 * checksum against the restored payload. VersucheFindenRahmen scans arbitrary text and uses
 * VersucheDekodieren to test each candidate without throwing.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kodiert und dekodiert FB2-Rahmen als Base64url.
/// Format: FB2|KOPF|NUTZDATEN
/// Der Kopf enthaelt Rahmenart, Modus, Sequenz, Rufzeichen, Laenge und CRC-16.
/// </summary>
public static class Fb2RahmenCodec
{
    /// <summary>Startmarker fuer textuelle FB2-Rahmenablagen.</summary>
    public const string RahmenMarker = "FB2";
    /// <summary>
    /// Version 1 headers have no compression byte, while version 2 inserts one right after the
    /// version. Readers must therefore branch on this value before reading any later field.
    /// </summary>
    private const byte VersionUnkomprimiert = 1;
    private const byte VersionMitKompression = 2;

    /// <summary>
    /// These leading header bytes are compared one by one in DekodiereKopf after the checksum
    /// passes; any mismatch rejects the header.
    /// </summary>
    private static readonly byte[] Magie = [70, 66, 50];

    /// <summary>Erzeugt einen textuellen FB2-Rahmen aus Nutzdaten und Adressen.</summary>
    public static Fb2Rahmen Kodiere(
        Fb2RahmenArt art,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string absender,
        string empfaenger,
        byte[] nutzdaten)
    {
        nutzdaten ??= [];
        var kompression = NutzdatenKompression.KomprimiereAutomatisch(nutzdaten);
        var uebertrageneNutzdaten = kompression.IstKomprimiert ? kompression.Daten : nutzdaten;
        var rahmenVersion = kompression.IstKomprimiert ? VersionMitKompression : VersionUnkomprimiert;
        // Checksum and length are taken from the original payload, not the compressed one, so
        // Dekodiere can verify them only after decompressing.
        var nutzdatenPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten);
        var kopfBytes = ErzeugeKopfBytes(
            rahmenVersion,
            kompression.Art,
            art,
            modus,
            sequenznummer,
            absender,
            empfaenger,
            nutzdaten.Length,
            nutzdatenPruefsumme);
        var kopfPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(kopfBytes);
        // The header checksum is appended high byte first, and DekodiereKopf reads it back from
        // the last two bytes in the same order.
        var kopfGesamt = kopfBytes.Concat(new byte[] { (byte)(kopfPruefsumme >> 8), (byte)(kopfPruefsumme & 0xff) }).ToArray();
        var kopf = new Fb2Rahmenkopf(
            rahmenVersion,
            art,
            modus,
            sequenznummer,
            BereinigeRufzeichen(absender),
            BereinigeRufzeichen(empfaenger),
            nutzdaten.Length,
            nutzdatenPruefsumme,
            kopfPruefsumme,
            kompression.Art,
            uebertrageneNutzdaten.Length);
        // The uncompressed payload goes into the result but the compressed bytes go into the text,
        // so the returned Nutzdaten and the text's third part can differ.
        var rahmenText = $"{RahmenMarker}|{ZuBase64Url(kopfGesamt)}|{ZuBase64Url(uebertrageneNutzdaten)}";
        return new Fb2Rahmen(kopf, nutzdaten, rahmenText);
    }

    /// <summary>Prueft, ob ein Rahmen dekodierbar ist.</summary>
    public static bool VersucheDekodieren(string rahmenText, out Fb2Rahmen rahmen, out string fehler)
    {
        try
        {
            rahmen = Dekodiere(rahmenText);
            fehler = string.Empty;
            return true;
        }
        catch (Exception exception) when (exception is FormatException or ArgumentException or OverflowException)
        {
            // Only format, argument and overflow errors become a false result. For example,
            // malformed Base64 rejected by Convert.FromBase64String arrives here as a
            // FormatException, and its message is passed out.
            rahmen = null;
            fehler = exception.Message;
            return false;
        }
    }

    /// <summary>Dekodiert einen textuellen FB2-Rahmen.</summary>
    public static Fb2Rahmen Dekodiere(string rahmenText)
    {
        // Exactly three parts are required, so any extra '|' makes the frame invalid; the
        // Base64url alphabet used for both parts never contains '|'.
        var teile = rahmenText.Trim().Split('|');
        if (teile.Length != 3 || teile[0] != RahmenMarker)
        {
            throw new FormatException("Der Rahmen ist kein gültiger FB2-Rahmen.");
        }

        var kopfGesamt = VonBase64Url(teile[1]);
        var uebertrageneNutzdaten = VonBase64Url(teile[2]);
        var kopf = DekodiereKopf(kopfGesamt);
        // Decompression receives the expected length from the header. The length and checksum
        // checks below then run on the restored bytes.
        var nutzdaten = kopf.Kompression == NutzdatenKompressionsart.Keine
            ? uebertrageneNutzdaten
            : NutzdatenKompression.Dekomprimiere(uebertrageneNutzdaten, kopf.Kompression, kopf.NutzdatenBytes);

        if (kopf.NutzdatenBytes != nutzdaten.Length)
        {
            throw new FormatException("Die FB2-Nutzdatenlänge passt nicht zum Rahmenkopf.");
        }

        var crc = FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten);
        if (kopf.NutzdatenPruefsumme != crc)
        {
            throw new FormatException("Die FB2-Nutzdatenprüfsumme ist ungültig.");
        }

        // DekodiereKopf leaves the transmitted payload size at 0 because it never sees the
        // payload, so the size is filled in here from the raw third part.
        return new Fb2Rahmen(
            kopf with { UebertrageneNutzdatenBytes = uebertrageneNutzdaten.Length },
            nutzdaten,
            rahmenText.Trim());
    }

    /// <summary>Dekodiert einen FB2-Rahmenkopf ohne Nutzdaten.</summary>
    public static Fb2Rahmenkopf DekodiereKopf(byte[] kopfBytes)
    {
        // Anything shorter than 19 bytes is refused before the checksum is computed. Headers that
        // pass this test but are still incomplete fail later in the Lese helpers or in the
        // callsign bounds check.
        if (kopfBytes.Length < 19)
        {
            throw new FormatException("Der FB2-Rahmenkopf ist zu kurz.");
        }

        // The last two bytes are the big-endian checksum over everything before them, and it is
        // checked before any field is read.
        var ohneKopfCrc = kopfBytes[..^2];
        var kopfCrc = (ushort)((kopfBytes[^2] << 8) | kopfBytes[^1]);
        var berechneterKopfCrc = FunkbrueckePaketCodec.Crc16Ccitt(ohneKopfCrc);
        if (kopfCrc != berechneterKopfCrc)
        {
            throw new FormatException("Die FB2-Kopfprüfsumme ist ungültig.");
        }

        var position = 0;
        for (var i = 0; i < Magie.Length; i++)
        {
            if (kopfBytes[position++] != Magie[i])
            {
                throw new FormatException("Der FB2-Rahmenkopf enthält eine falsche Kennung.");
            }
        }

        var version = LeseByte(kopfBytes, ref position);
        if (version is not VersionUnkomprimiert and not VersionMitKompression)
        {
            throw new FormatException($"Die FB2-Rahmenversion {version} wird nicht unterstützt.");
        }

        // In a version 2 header the compression byte sits at index 4 and the frame kind at index
        // 5. In version 1 the frame kind sits at index 4 and the compression is taken as none.
        var kompression = version == VersionMitKompression
            ? (NutzdatenKompressionsart)LeseByte(kopfBytes, ref position)
            : NutzdatenKompressionsart.Keine;
        if (!Enum.IsDefined(typeof(NutzdatenKompressionsart), kompression))
        {
            throw new FormatException("Der FB2-Rahmenkopf enthält eine unbekannte Kompressionsart.");
        }

        var art = (Fb2RahmenArt)LeseByte(kopfBytes, ref position);
        if (!Enum.IsDefined(typeof(Fb2RahmenArt), art))
        {
            throw new FormatException("Der FB2-Rahmenkopf enthält eine unbekannte Rahmenart.");
        }

        var modus = (Fb2UebertragungsModus)LeseByte(kopfBytes, ref position);
        if (!Fb2ModusKatalog.Alle.Any(definition => definition.Modus == modus))
        {
            throw new FormatException("Der FB2-Rahmenkopf enthält einen unbekannten Übertragungsmodus.");
        }

        var sequenznummer = LeseUInt16(kopfBytes, ref position);
        var nutzdatenBytes = (int)LeseUInt32(kopfBytes, ref position);
        var nutzdatenPruefsumme = LeseUInt16(kopfBytes, ref position);
        var absender = LeseRufzeichen(kopfBytes, ref position);
        var empfaenger = LeseRufzeichen(kopfBytes, ref position);
        // The fields must end exactly where the checksum starts, so any leftover bytes after the
        // receiver callsign are rejected.
        if (position != kopfBytes.Length - 2)
        {
            throw new FormatException("Der FB2-Rahmenkopf enthält überzählige Daten.");
        }

        return new Fb2Rahmenkopf(
            version,
            art,
            modus,
            sequenznummer,
            absender,
            empfaenger,
            nutzdatenBytes,
            nutzdatenPruefsumme,
            kopfCrc,
            kompression,
            0);
    }

    /// <summary>Sucht in einem groesseren Textpuffer nach einem FB2-Rahmen.</summary>
    public static bool VersucheFindenRahmen(string text, out string rahmenText, out Fb2Rahmen rahmen, out string fehler)
    {
        // These defaults cover the case where no marker exists, so returning false without
        // entering the loop still yields a message.
        rahmenText = string.Empty;
        rahmen = null;
        fehler = "FB2-Startmarker nicht gefunden.";

        var marker = RahmenMarker + "|";
        var suchStart = text.IndexOf(marker, StringComparison.Ordinal);
        while (suchStart >= 0)
        {
            // If no further '|' follows this marker, no later marker can exist either, because its
            // own separator would have been found; the search stops here.
            var zweiterTrenner = text.IndexOf('|', suchStart + RahmenMarker.Length + 1);
            if (zweiterTrenner < 0)
            {
                fehler = "FB2-Kopftrenner nicht gefunden.";
                return false;
            }

            // Only the payload part is bounded by character class, while the header part runs from
            // the marker to the second separator. For example, in "x FB2|abc|def rest" the
            // candidate is "FB2|abc|def", because the space ends the scan.
            var ende = FindeRahmenEnde(text, zweiterTrenner + 1);
            var kandidat = text[suchStart..ende];
            if (VersucheDekodieren(kandidat, out rahmen, out fehler))
            {
                rahmenText = kandidat;
                return true;
            }

            // After a failure the search resumes one character past the current marker, so later
            // frames are still tried, and fehler keeps the last decoding error.
            suchStart = text.IndexOf(marker, suchStart + 1, StringComparison.Ordinal);
        }

        return false;
    }

    private static byte[] ErzeugeKopfBytes(
        byte rahmenVersion,
        NutzdatenKompressionsart kompression,
        Fb2RahmenArt art,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string absender,
        string empfaenger,
        int nutzdatenBytes,
        ushort nutzdatenPruefsumme)
    {
        var daten = new List<byte>(48);
        daten.AddRange(Magie);
        daten.Add(rahmenVersion);
        // This matches the branch in DekodiereKopf: the compression byte is written only for
        // version 2.
        if (rahmenVersion == VersionMitKompression)
        {
            daten.Add((byte)kompression);
        }

        daten.Add((byte)art);
        daten.Add((byte)modus);
        SchreibeUInt16(daten, sequenznummer);
        // The length is written as four big-endian bytes, and the clamp keeps a negative length
        // from wrapping to a huge unsigned number.
        SchreibeUInt32(daten, (uint)Math.Clamp(nutzdatenBytes, 0, int.MaxValue));
        SchreibeUInt16(daten, nutzdatenPruefsumme);
        SchreibeRufzeichen(daten, absender);
        SchreibeRufzeichen(daten, empfaenger);
        return daten.ToArray();
    }

    private static void SchreibeRufzeichen(List<byte> daten, string rufzeichen)
    {
        // Callsigns are cleaned to at most 12 characters first, so their length always fits in the
        // single length byte.
        var ascii = Encoding.ASCII.GetBytes(BereinigeRufzeichen(rufzeichen));
        daten.Add((byte)ascii.Length);
        daten.AddRange(ascii);
    }

    private static string LeseRufzeichen(byte[] daten, ref int position)
    {
        var laenge = LeseByte(daten, ref position);
        // The length byte must be nonzero, and the callsign must end before the two checksum bytes
        // so it never reads into them.
        if (laenge == 0 || position + laenge > daten.Length - 2)
        {
            throw new FormatException("Der FB2-Rahmenkopf enthält ein ungültiges Rufzeichen.");
        }

        var text = Encoding.ASCII.GetString(daten, position, laenge);
        position += laenge;
        return BereinigeRufzeichen(text);
    }

    /// <summary>
    /// Trims, upper-cases and keeps only letters, digits, '-' and '/', up to 12 characters; for
    /// example " ab/c-1 " becomes "AB/C-1". An empty result becomes "UNBEKANNT", so an encoded
    /// callsign is never empty. Letters outside ASCII pass this filter, but Encoding.ASCII writes
    /// them as '?', which this cleanup drops again on decoding.
    /// </summary>
    private static string BereinigeRufzeichen(string rufzeichen)
    {
        var erlaubt = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant()
            .Where(zeichen => char.IsLetterOrDigit(zeichen) || zeichen is '-' or '/')
            .Take(12)
            .ToArray();
        var text = new string(erlaubt);
        return string.IsNullOrWhiteSpace(text) ? "UNBEKANNT" : text;
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    private static void SchreibeUInt32(List<byte> daten, uint wert)
    {
        daten.Add((byte)(wert >> 24));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }

    private static byte LeseByte(byte[] daten, ref int position)
    {
        if (position >= daten.Length)
        {
            throw new FormatException("Der FB2-Rahmenkopf endet unerwartet.");
        }

        return daten[position++];
    }

    private static ushort LeseUInt16(byte[] daten, ref int position)
    {
        if (position + 2 > daten.Length)
        {
            throw new FormatException("Der FB2-Rahmenkopf endet unerwartet.");
        }

        var wert = (ushort)((daten[position] << 8) | daten[position + 1]);
        position += 2;
        return wert;
    }

    private static uint LeseUInt32(byte[] daten, ref int position)
    {
        if (position + 4 > daten.Length)
        {
            throw new FormatException("Der FB2-Rahmenkopf endet unerwartet.");
        }

        // The bytes are combined in an int, where a top byte of 0x80 or more makes the value
        // negative; the unchecked cast back to uint keeps the same bit pattern.
        var wert = (daten[position] << 24) | (daten[position + 1] << 16) | (daten[position + 2] << 8) | daten[position + 3];
        position += 4;
        return unchecked((uint)wert);
    }

    /// <summary>
    /// Returns the exclusive end index: the first character outside the accepted set, or the end of
    /// the text.
    /// </summary>
    private static int FindeRahmenEnde(string text, int start)
    {
        var ende = start;
        while (ende < text.Length && IstBase64UrlZeichen(text[ende]))
        {
            ende++;
        }

        return ende;
    }

    private static bool IstBase64UrlZeichen(char zeichen)
    {
        // char.IsLetterOrDigit also accepts letters and digits outside ASCII, which widens a
        // candidate; decoding then rejects it.
        return char.IsLetterOrDigit(zeichen) || zeichen is '-' or '_';
    }

    private static string ZuBase64Url(byte[] daten)
    {
        // This is standard Base64 with the '=' padding removed and '+' and '/' swapped for '-' and
        // '_', so the output never contains '|'.
        return Convert.ToBase64String(daten).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static byte[] VonBase64Url(string text)
    {
        var normal = text.Replace('-', '+').Replace('_', '/');
        // Restores padding up to a multiple of four: length 6 gets two '=' and length 8 gets none.
        // A length with remainder 1 gets three, which Convert.FromBase64String then rejects.
        normal = normal.PadRight(normal.Length + ((4 - (normal.Length % 4)) % 4), '=');
        return Convert.FromBase64String(normal);
    }
}
