/*
 * Compresses byte payloads with Brotli only when that pays off, and wraps the result in a small
 * binary envelope that the receiving side detects and unpacks. KomprimiereAutomatisch produces the
 * raw Brotli result. VerpackeWennSinnvoll either prepends a header (marker, codec byte, big-endian
 * original length, CRC-16 of the uncompressed bytes) or returns a plain copy.
 * EntpackeUmschlagWennVorhanden reverses this and passes input without the marker through
 * unchanged. Decoding checks the declared length and the checksum after decompression and reports
 * malformed envelopes as FormatException, while FormatiereBilanz turns the byte counts into a
 * status text.
 */
using System.IO.Compression;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Transparente Komprimierung textueller Nutzdaten.
///
/// Der Codec ist Brotli mit maximaler Kompressionsstufe (RFC 7932).
/// </summary>
public static class NutzdatenKompression
{
    /// <summary>
    /// Four-byte marker at the start of every envelope; HatUmschlag compares the input against it
    /// to decide whether to unpack.
    /// </summary>
    private static readonly byte[] UmschlagMagie =
    {
        (byte)'F',
        (byte)'B',
        (byte)'Z',
        (byte)'1'
    };
    /// <summary>
    /// Returns Brotli output only when it is strictly shorter than the input, otherwise Keine with
    /// a copy of the input, so this step never hands back a larger payload; null is treated like an
    /// empty array.
    /// </summary>
    public static NutzdatenKompressionsErgebnis KomprimiereAutomatisch(
        byte[] daten)
    {
        var quelle = daten ?? [];

        if (quelle.Length == 0)
        {
            return new NutzdatenKompressionsErgebnis(
                NutzdatenKompressionsart.Keine,
                0,
                0,
                []);
        }

        var statischeBrotli = KomprimiereBrotliMaximal(quelle);

        // An empty Brotli result, or one that is not smaller, falls back; for example, 20 input
        // bytes compressing to 24 return Keine with 20 and 20.
        if (statischeBrotli.Length == 0 ||
            statischeBrotli.Length >= quelle.Length)
        {
            return new NutzdatenKompressionsErgebnis(
                NutzdatenKompressionsart.Keine,
                quelle.Length,
                quelle.Length,
                quelle.ToArray());
        }

        return new NutzdatenKompressionsErgebnis(
            NutzdatenKompressionsart.Brotli,
            quelle.Length,
            statischeBrotli.Length,
            statischeBrotli);
    }

    /// <summary>
    /// Reports through ergebnis what was actually chosen, and overwrites it with Keine when the
    /// envelope is skipped, so ergebnis tells whether the returned bytes are compressed; its
    /// UebertrageneBytes excludes the header.
    /// </summary>
    public static byte[] VerpackeWennSinnvoll(
        byte[] daten,
        out NutzdatenKompressionsErgebnis ergebnis)
    {
        var quelle = daten ?? [];
        ergebnis = KomprimiereAutomatisch(quelle);

        // The header adds one codec byte, four length bytes and two checksum bytes after the
        // marker, 11 bytes in all; HatUmschlag uses the same minimum.
        var umschlagLaenge = UmschlagMagie.Length + 7;

        // Compression must also pay for the header: 1000 bytes that Brotli shrinks to 995 give 995
        // + 11 = 1006 >= 1000, so the raw copy is returned instead.
        if (!ergebnis.IstKomprimiert ||
            ergebnis.Daten.Length + umschlagLaenge >= quelle.Length)
        {
            ergebnis = new NutzdatenKompressionsErgebnis(
                NutzdatenKompressionsart.Keine,
                quelle.Length,
                quelle.Length,
                quelle.ToArray());

            return quelle.ToArray();
        }

        var umschlag = new List<byte>(
            umschlagLaenge + ergebnis.Daten.Length);
        umschlag.AddRange(UmschlagMagie);
        umschlag.Add((byte)ergebnis.Art);
        // Length and checksum are written big-endian and describe the uncompressed input, so the
        // receiver can verify its result after decompression.
        SchreibeUInt32(umschlag, (uint)ergebnis.OriginalBytes);
        SchreibeUInt16(
            umschlag,
            FunkbrueckePaketCodec.Crc16Ccitt(quelle));
        umschlag.AddRange(ergebnis.Daten);

        return umschlag.ToArray();
    }

    /// <summary>
    /// Input without the marker, including anything shorter than 11 bytes, is returned as a copy
    /// with Keine; uebertrageneBytes is set before any check and always counts the full input,
    /// header included.
    /// </summary>
    public static byte[] EntpackeUmschlagWennVorhanden(
        byte[] daten,
        out NutzdatenKompressionsart art,
        out int originalBytes,
        out int uebertrageneBytes)
    {
        daten ??= [];
        uebertrageneBytes = daten.Length;

        if (!HatUmschlag(daten))
        {
            art = NutzdatenKompressionsart.Keine;
            originalBytes = daten.Length;
            return [.. daten];
        }

        var position = UmschlagMagie.Length;
        art = (NutzdatenKompressionsart)LeseByte(daten, ref position);
        var originalLaenge = LeseUInt32(daten, ref position);

        // originalBytes is an int and also serves as the decompression limit, so larger values are
        // rejected; a zero length is only accepted together with Keine.
        if (originalLaenge > int.MaxValue ||
            (originalLaenge == 0 && art != NutzdatenKompressionsart.Keine))
        {
            throw new FormatException(
                "Die Nutzdatenlänge im Kompressionsumschlag ist ungültig.");
        }

        originalBytes = (int)originalLaenge;
        var erwarteteCrc16 = LeseUInt16(daten, ref position);
        // Everything after the 11-byte header is the codec stream.
        var nutzdaten = daten[position..];
        // Passing originalBytes caps the output while decompressing, so an oversized stream fails
        // early instead of being expanded completely.
        var entpackt = Dekomprimiere(
            nutzdaten,
            art,
            originalBytes);

        if (entpackt.Length != originalBytes)
        {
            throw new FormatException(
                "Die dekomprimierte Nutzdatenlänge passt nicht zum " +
                "Kompressionsumschlag.");
        }

        // The checksum covers the decompressed bytes, matching how VerpackeWennSinnvoll computed
        // it from the source.
        if (FunkbrueckePaketCodec.Crc16Ccitt(entpackt) != erwarteteCrc16)
        {
            throw new FormatException(
                "Die dekomprimierte Nutzdatenprüfsumme ist ungültig.");
        }

        return entpackt;
    }

    /// <summary>
    /// An erwarteteLaenge of 0 or less disables the output limit; a codec byte with no matching
    /// case raises FormatException.
    /// </summary>
    public static byte[] Dekomprimiere(
        byte[] daten,
        NutzdatenKompressionsart art,
        int erwarteteLaenge = 0)
    {
        daten ??= [];

        return art switch
        {
            NutzdatenKompressionsart.Keine => [.. daten],
            NutzdatenKompressionsart.Brotli =>
                DekomprimiereBrotli(daten, erwarteteLaenge),
            _ => throw new FormatException(
                $"Die Kompressionsart {art} wird nicht unterstützt.")
        };
    }

    public static string Formatiere(NutzdatenKompressionsart art)
    {
        return art switch
        {
            NutzdatenKompressionsart.Keine => "keine",
            NutzdatenKompressionsart.Brotli => "Brotli",
            _ => art.ToString()
        };
    }

    /// <summary>
    /// For example, 1000 original and 250 transmitted bytes give (1000 - 250) * 100.0 / 1000 = 75,
    /// shown as 75 % smaller; the N0 digit grouping follows the current culture.
    /// </summary>
    public static string FormatiereBilanz(
        NutzdatenKompressionsart art,
        int originalBytes,
        int uebertrageneBytes)
    {
        // Zero or negative counts mean there was no payload; a transmitted count that is not
        // smaller is reported as uncompressed.
        if (originalBytes <= 0 || uebertrageneBytes <= 0)
        {
            return "Kompression: keine Nutzdaten.";
        }

        if (art == NutzdatenKompressionsart.Keine ||
            uebertrageneBytes >= originalBytes)
        {
            return $"Kompression: keine ({originalBytes:N0} Byte).";
        }

        var ersparnis = (originalBytes - uebertrageneBytes)
            * 100.0
            / originalBytes;

        return
            $"Kompression: {Formatiere(art)} " +
            $"{originalBytes:N0}->{uebertrageneBytes:N0} Byte " +
            $"({ersparnis:0.#} % kleiner).";
    }

    private static bool HatUmschlag(byte[] daten)
    {
        // Inputs shorter than the full 11-byte header cannot be envelopes and are treated as plain
        // data.
        if (daten.Length < UmschlagMagie.Length + 7)
        {
            return false;
        }

        for (var index = 0; index < UmschlagMagie.Length; index++)
        {
            if (daten[index] != UmschlagMagie[index])
            {
                return false;
            }
        }

        return true;
    }

    private static byte[] KomprimiereBrotliMaximal(byte[] daten)
    {
        using var speicher = new MemoryStream();

        // The Brotli stream must be disposed before ToArray so it flushes its final block;
        // leaveOpen keeps speicher usable after that.
        using (var stream = new BrotliStream(
                   speicher,
                   CompressionLevel.SmallestSize,
                   leaveOpen: true))
        {
            stream.Write(daten, 0, daten.Length);
        }

        return speicher.ToArray();
    }

    private static byte[] DekomprimiereBrotli(
        byte[] daten,
        int erwarteteLaenge)
    {
        // Brotli stream errors are converted to FormatException below; the length-limit
        // FormatException does not match the filter and propagates unchanged.
        try
        {
            using var speicher = new MemoryStream(daten);
            using var stream = new BrotliStream(
                speicher,
                CompressionMode.Decompress);
            using var ausgabe = new MemoryStream();
            var puffer = new byte[81920];
            int gelesen;

            while ((gelesen = stream.Read(puffer, 0, puffer.Length)) > 0)
            {
                // The check runs before writing, so the output never exceeds erwarteteLaenge; with
                // 100 expected and 80 already written, a 30-byte chunk throws.
                if (erwarteteLaenge > 0 &&
                    ausgabe.Length + gelesen > erwarteteLaenge)
                {
                    throw new FormatException(
                        "Die dekomprimierte Nutzdatenlänge überschreitet " +
                        "die erwartete Länge.");
                }

                ausgabe.Write(puffer, 0, gelesen);
            }

            return ausgabe.ToArray();
        }
        catch (Exception ausnahme)
            when (ausnahme is InvalidDataException
                     or InvalidOperationException)
        {
            throw new FormatException(
                "Die Brotli-Nutzdaten lassen sich nicht dekomprimieren.",
                ausnahme);
        }
    }

    /// <summary>
    /// Big-endian, high byte first: 0x1234 becomes 0x12 then 0x34.
    /// </summary>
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

    /// <summary>
    /// Each reader checks bounds before reading and advances position, so truncated input raises
    /// FormatException rather than an index error.
    /// </summary>
    private static byte LeseByte(byte[] daten, ref int position)
    {
        if (position >= daten.Length)
        {
            throw new FormatException(
                "Der Kompressionsumschlag ist unvollständig.");
        }

        return daten[position++];
    }

    private static ushort LeseUInt16(byte[] daten, ref int position)
    {
        if (position + 2 > daten.Length)
        {
            throw new FormatException(
                "Der Kompressionsumschlag ist unvollständig.");
        }

        ushort wert = (ushort)((daten[position] << 8) | daten[position + 1]);
        position += 2;
        return wert;
    }

    private static uint LeseUInt32(byte[] daten, ref int position)
    {
        if (position + 4 > daten.Length)
        {
            throw new FormatException(
                "Der Kompressionsumschlag ist unvollständig.");
        }

        // The shifts happen in int, so a first byte of 0x80 or more yields a negative value; the
        // unchecked cast restores the bit pattern, e.g. 80 00 00 00 becomes 2147483648, which the
        // caller rejects as too large.
        int wert = (daten[position] << 24)
                   | (daten[position + 1] << 16)
                   | (daten[position + 2] << 8)
                   | daten[position + 3];
        position += 4;
        return unchecked((uint)wert);
    }

}
