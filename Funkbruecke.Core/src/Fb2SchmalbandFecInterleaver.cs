/*
 * Turns validated blocks into a coded byte stream and then a column-by-column interleaved stream,
 * and checks such blocks by building them again. ErzeugeLaborcode sends each block through
 * ErzeugeLaborblock. That method computes parity from the block's FEC input bytes and header
 * fields, pairs each input byte with its parity byte, takes a column count from the profile, and
 * interleaves the result. PruefeLaborblock repeats these steps on the stored source block and
 * compares every stored array, the column count and both CRC-16 values. It also confirms that
 * EntschachteleBytes gives back the coded stream.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Laborcode für die schmale SB-R-Vorwärtsfehlerkorrektur zwischen Fb2-Blockcodierung und späterem Symbolplan.
/// </summary>
public static class Fb2SchmalbandFecInterleaver
{
    /// <summary>
    /// Divisor that turns the interleaver window, in bytes, into a column count. The row count is
    /// later derived from the stream length, so a stream longer than the window simply gets more
    /// rows.
    /// </summary>
    private const int LaborInterleaverZeilen = 4;

    /// <summary>
    /// Erzeugt aus einzeln geprüften SB-R-Blöcken den prüfbaren Fehlerschutz- und Verschachtelungslaborcode.
    /// </summary>
    public static Fb2SchmalbandFecErgebnis ErzeugeLaborcode(Fb2SchmalbandBlockCodecErgebnis blockErgebnis)
    {
        ArgumentNullException.ThrowIfNull(blockErgebnis);

        if (blockErgebnis.Bloecke.Count == 0)
        {
            throw new ArgumentException("Der SB-R-FEC-Laborcode benötigt mindestens einen Block.", nameof(blockErgebnis));
        }

        // Each block is validated inside ErzeugeLaborblock, so one invalid block throws
        // ArgumentException and no partial result is returned.
        var bloecke = blockErgebnis.Bloecke.Select(block => ErzeugeLaborblock(blockErgebnis.Profil, block)).ToArray();

        return new Fb2SchmalbandFecErgebnis(
            blockErgebnis.Profil,
            blockErgebnis.Sequenznummer,
            bloecke,
            bloecke.Sum(block => block.EingangBits),
            bloecke.Sum(block => block.CodierteBits),
            bloecke.Sum(block => block.InterleaverBits),
            blockErgebnis.Profil.InterleaverTiefeMillisekunden);
    }

    /// <summary>
    /// Prüft einen FEC-Laborblock gegen den wiederholbaren Paritätscode und den Interleaver.
    /// </summary>
    public static bool PruefeLaborblock(Fb2SchmalbandProfilDefinition profil, Fb2SchmalbandFecBlock block)
    {
        if (block is null ||
            block.SystematischeBytes is null ||
            block.ParitaetsBytes is null ||
            block.CodierteBytes is null ||
            block.InterleaverBytes is null ||
            !Fb2SchmalbandBlockCodec.PruefeBlock(block.QuellBlock))
        {
            return false;
        }

        var fecEingang = block.QuellBlock.FecEingangBytes;

        if (!block.SystematischeBytes.SequenceEqual(fecEingang))
        {
            return false;
        }

        // Parity depends on the header's sequence number and block index, so a block with a
        // changed header fails here even if its data bytes match.
        var paritaet = ErzeugeParitaetsBytes(block.QuellBlock);

        if (!block.ParitaetsBytes.SequenceEqual(paritaet))
        {
            return false;
        }

        var kombiniert = KombiniereSystematischUndParitaet(fecEingang, paritaet);

        if (!block.CodierteBytes.SequenceEqual(kombiniert))
        {
            return false;
        }

        var spalten = BerechneInterleaverSpalten(profil, kombiniert.Length);
        var erwarteterInterleaver = VerschachteleBytes(kombiniert, spalten);

        // Both CRCs are recomputed over the stored arrays. The final round trip confirms that the
        // stored interleaved bytes, with the stored column count, map back to the coded bytes.
        return block.InterleaverSpalten == spalten &&
               block.CodiertePruefsumme == FunkbrueckePaketCodec.Crc16Ccitt(block.CodierteBytes) &&
               block.InterleaverPruefsumme == FunkbrueckePaketCodec.Crc16Ccitt(block.InterleaverBytes) &&
               block.InterleaverBytes.SequenceEqual(erwarteterInterleaver) &&
               EntschachteleBytes(block.InterleaverBytes, spalten).SequenceEqual(block.CodierteBytes);
    }

    /// <summary>
    /// Hebt den Labor-Interleaver wieder auf und liefert den ursprünglichen codierten Blockstrom zurück.
    /// </summary>
    public static byte[] EntschachteleBytes(byte[] interleaverBytes, int spalten)
    {
        interleaverBytes ??= [];

        if (interleaverBytes.Length == 0)
        {
            return [];
        }

        spalten = Math.Clamp(spalten, 1, interleaverBytes.Length);

        var zeilen = (int)Math.Ceiling(interleaverBytes.Length / (double)spalten);
        var ergebnis = new byte[interleaverBytes.Length];
        var quellIndex = 0;

        // Reads the input in order and writes each byte back to its row-major position, column by
        // column, skipping cells beyond the short last row just as VerschachteleBytes does.
        // Example: with 6 bytes and 4 columns there are 2 rows; the interleaved order is original
        // indices 0,4,1,5,2,3, and this loop puts them back at exactly those indices.
        for (var spalte = 0; spalte < spalten; spalte++)
        {
            for (var zeile = 0; zeile < zeilen; zeile++)
            {
                var zielIndex = zeile * spalten + spalte;

                if (zielIndex < ergebnis.Length)
                {
                    ergebnis[zielIndex] = interleaverBytes[quellIndex++];
                }
            }
        }

        return ergebnis;
    }

    private static Fb2SchmalbandFecBlock ErzeugeLaborblock(Fb2SchmalbandProfilDefinition profil, Fb2SchmalbandBlock block)
    {
        if (!Fb2SchmalbandBlockCodec.PruefeBlock(block))
        {
            throw new ArgumentException("Der SB-R-FEC-Laborcode kann nur gültige Blöcke codieren.", nameof(block));
        }

        var systematisch = block.FecEingangBytes.ToArray();
        var paritaet = ErzeugeParitaetsBytes(block);
        var codiert = KombiniereSystematischUndParitaet(systematisch, paritaet);
        var spalten = BerechneInterleaverSpalten(profil, codiert.Length);
        var interleaver = VerschachteleBytes(codiert, spalten);

        return new Fb2SchmalbandFecBlock(
            block,
            systematisch,
            paritaet,
            codiert,
            interleaver,
            spalten,
            FunkbrueckePaketCodec.Crc16Ccitt(codiert),
            FunkbrueckePaketCodec.Crc16Ccitt(interleaver));
    }

    /// <summary>
    /// Gives one parity byte per input byte. Each parity byte is the input byte rotated left by
    /// index % 7 + 1 bits, XORed with its left neighbour, its right neighbour and a position salt.
    /// At the edges, the missing left neighbour is the low byte of the sequence number and the
    /// missing right neighbour is the block index cast to a byte.
    /// </summary>
    private static byte[] ErzeugeParitaetsBytes(Fb2SchmalbandBlock block)
    {
        var eingang = block.FecEingangBytes;
        var paritaet = new byte[eingang.Length];

        for (var index = 0; index < eingang.Length; index++)
        {
            var vorherigeQuelle = index == 0
                ? (byte)(block.Kopf.Sequenznummer & 0xFF)
                : eingang[index - 1];
            var folgendeQuelle = index + 1 < eingang.Length
                ? eingang[index + 1]
                : (byte)block.Kopf.BlockIndex;
            // Example: index 3 in block 2 gives (93 + 34) & 0xFF = 127, so equal data at the same
            // position in different blocks gets different parity.
            var positionssalz = (byte)((index * 31 + block.Kopf.BlockIndex * 17) & 0xFF);

            paritaet[index] = (byte)(RotiereLinks(eingang[index], index % 7 + 1) ^ vorherigeQuelle ^ folgendeQuelle ^ positionssalz);
        }

        return paritaet;
    }

    /// <summary>
    /// Alternates s0, p0, s1, p1, and so on, so the coded stream is twice the input length. The
    /// loop runs over the systematic length.
    /// </summary>
    private static byte[] KombiniereSystematischUndParitaet(byte[] systematisch, byte[] paritaet)
    {
        var codiert = new byte[systematisch.Length + paritaet.Length];

        for (var index = 0; index < systematisch.Length; index++)
        {
            codiert[index * 2] = systematisch[index];
            codiert[index * 2 + 1] = paritaet[index];
        }

        return codiert;
    }

    private static byte[] VerschachteleBytes(byte[] daten, int spalten)
    {
        if (daten.Length == 0)
        {
            return [];
        }

        spalten = Math.Clamp(spalten, 1, daten.Length);

        var zeilen = (int)Math.Ceiling(daten.Length / (double)spalten);
        var ergebnis = new List<byte>(daten.Length);

        for (var spalte = 0; spalte < spalten; spalte++)
        {
            for (var zeile = 0; zeile < zeilen; zeile++)
            {
                var quellIndex = zeile * spalten + spalte;

                if (quellIndex < daten.Length)
                {
                    ergebnis.Add(daten[quellIndex]);
                }
            }
        }

        return ergebnis.ToArray();
    }

    /// <summary>
    /// Converts the depth to bytes as milliseconds times bit rate divided by 8000, using integer
    /// division with a floor of 1. It caps this at the stream length, then divides by four rows and
    /// rounds up. Example: 40 ms at 2400 bit/s gives 12 bytes; with 20 coded bytes the window is
    /// 12, which gives 3 columns.
    /// </summary>
    private static int BerechneInterleaverSpalten(Fb2SchmalbandProfilDefinition profil, int codierteBytes)
    {
        if (codierteBytes <= 1)
        {
            return 1;
        }

        var interleaverBytes = Math.Max(1, profil.InterleaverTiefeMillisekunden * Math.Max(1, profil.RohbitrateBitProSekunde) / 8000);
        var wirksamesFenster = Math.Min(codierteBytes, interleaverBytes);

        return Math.Clamp((int)Math.Ceiling(wirksamesFenster / (double)LaborInterleaverZeilen), 1, codierteBytes);
    }

    /// <summary>
    /// Callers pass index % 7 + 1, which already lies in 1..7. Bits shifted above bit 7 are dropped
    /// by the byte cast. Example: 0x81 rotated by 1 gives 0x03.
    /// </summary>
    private static byte RotiereLinks(byte wert, int bits)
    {
        bits = Math.Clamp(bits, 1, 7);

        return (byte)((wert << bits) | (wert >> (8 - bits)));
    }
}
