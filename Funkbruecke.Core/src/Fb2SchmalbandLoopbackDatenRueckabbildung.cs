/*
 * Maps a loopback plan back to bytes and checks them against the FEC stage behind its symbols.
 * ErzeugeDatenblock requires each block to pass Fb2SchmalbandLoopback.PruefeLoopbackblock at 48000
 * Hz, writes the decided symbol values back into a bit buffer, deinterleaves it and splits the
 * result into systematic and parity bytes. Every stage is compared with the FEC block's own
 * arrays, and the validity flags form a chain in which each stage also requires the one before.
 * Block checksums feed the plan checksum, and PruefeDatenblock recomputes a block from its source
 * to compare with stored values.
 */
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandLoopbackDatenRueckabbildung
{
    /// <summary>
    /// Throws on a null or empty plan; a block failing loopback verification throws
    /// ArgumentException from ErzeugeDatenblock. The plan is valid only if the loopback plan was
    /// valid, every data block is valid and the four byte-error counts summed over all blocks are
    /// zero.
    /// </summary>
    public static Fb2SchmalbandLoopbackDatenPlan ErzeugeDatenplan(Fb2SchmalbandLoopbackPlan loopbackPlan)
    {
        ArgumentNullException.ThrowIfNull(loopbackPlan);

        if (loopbackPlan.Bloecke.Count == 0)
        {
            throw new ArgumentException("Die SB-R-Datenrückabbildung benötigt mindestens einen Loopbackblock.", nameof(loopbackPlan));
        }

        var bloecke = loopbackPlan.Bloecke
            .Select(block => ErzeugeDatenblock(loopbackPlan.Profil, block))
            .ToArray();
        var fehlerhafteBytes = bloecke.Sum(block =>
            block.InterleaverByteFehler +
            block.CodierteByteFehler +
            block.SystematischeByteFehler +
            block.ParitaetsByteFehler);
        var gueltigeBloecke = bloecke.Count(block => block.IstGueltig);
        return new Fb2SchmalbandLoopbackDatenPlan(
            loopbackPlan.Profil,
            loopbackPlan.Sequenznummer,
            bloecke,
            bloecke.Sum(block => block.InterleaverBytes.Length),
            bloecke.Sum(block => block.SystematischeBytes.Length),
            fehlerhafteBytes,
            gueltigeBloecke,
            loopbackPlan.IstGueltig && gueltigeBloecke == bloecke.Length && fehlerhafteBytes == 0,
            BerechnePlanPruefsumme(bloecke, fehlerhafteBytes, gueltigeBloecke));
    }

    /// <summary>
    /// Returns false for a null block or any null byte array, and also when regeneration throws
    /// ArgumentException (including ArgumentNullException), FormatException or OverflowException;
    /// other exceptions propagate. Otherwise every counter, flag, checksum and byte array must
    /// equal the regenerated block exactly.
    /// </summary>
    public static bool PruefeDatenblock(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandLoopbackDatenBlock? block)
    {
        if (block?.InterleaverBytes is null ||
            block.CodierteBytes is null ||
            block.SystematischeBytes is null ||
            block.ParitaetsBytes is null)
        {
            return false;
        }

        try
        {
            var erwartet = ErzeugeDatenblock(profil, block.QuellBlock);
            return block.InterleaverBits == erwartet.InterleaverBits &&
                   block.InterleaverByteFehler == erwartet.InterleaverByteFehler &&
                   block.CodierteByteFehler == erwartet.CodierteByteFehler &&
                   block.SystematischeByteFehler == erwartet.SystematischeByteFehler &&
                   block.ParitaetsByteFehler == erwartet.ParitaetsByteFehler &&
                   block.InterleaverGueltig == erwartet.InterleaverGueltig &&
                   block.CodierungGueltig == erwartet.CodierungGueltig &&
                   block.FecEingangGueltig == erwartet.FecEingangGueltig &&
                   block.IstGueltig == erwartet.IstGueltig &&
                   block.InterleaverPruefsumme == erwartet.InterleaverPruefsumme &&
                   block.CodiertePruefsumme == erwartet.CodiertePruefsumme &&
                   block.RueckabbildungPruefsumme == erwartet.RueckabbildungPruefsumme &&
                   block.InterleaverBytes.SequenceEqual(erwartet.InterleaverBytes) &&
                   block.CodierteBytes.SequenceEqual(erwartet.CodierteBytes) &&
                   block.SystematischeBytes.SequenceEqual(erwartet.SystematischeBytes) &&
                   block.ParitaetsBytes.SequenceEqual(erwartet.ParitaetsBytes);
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    private static Fb2SchmalbandLoopbackDatenBlock ErzeugeDatenblock(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandLoopbackBlock loopbackBlock)
    {
        // The rate is fixed at 48000 Hz here, whatever rate the loopback block was built with.
        if (!Fb2SchmalbandLoopback.PruefeLoopbackblock(
                profil,
                loopbackBlock,
                48000))
        {
            throw new ArgumentException("Die SB-R-Datenrückabbildung benötigt einen prüfbaren Loopbackblock.", nameof(loopbackBlock));
        }

        // Four QuellBlock links lead from the loopback block down to the symbol block, whose own
        // QuellBlock is the FEC block that holds the reference arrays.
        var symbolBlock = loopbackBlock.QuellBlock.QuellBlock.QuellBlock.QuellBlock;
        var fecBlock = symbolBlock.QuellBlock;
        var interleaverBytesVorFec = ErzeugeInterleaverBytesAusLoopback(symbolBlock, loopbackBlock);
        var codierteBytes = Fb2SchmalbandFecInterleaver.EntschachteleBytes(
            interleaverBytesVorFec,
            fecBlock.InterleaverSpalten);
        // Coded bytes alternate systematic and parity, so [s0, p0, s1, p1] splits into [s0, s1]
        // and [p0, p1]; an odd length leaves one extra systematic byte.
        var systematischeBytes = codierteBytes.Where((_, index) => index % 2 == 0).ToArray();
        var paritaetsBytes = codierteBytes.Where((_, index) => index % 2 == 1).ToArray();
        var interleaverByteFehler = ZaehleByteFehler(interleaverBytesVorFec, fecBlock.InterleaverBytes);
        var codierteByteFehler = ZaehleByteFehler(codierteBytes, fecBlock.CodierteBytes);
        var systematischeByteFehler = ZaehleByteFehler(systematischeBytes, fecBlock.SystematischeBytes);
        var paritaetsByteFehler = ZaehleByteFehler(paritaetsBytes, fecBlock.ParitaetsBytes);
        // Interleaver validity needs a valid loopback block and an exact byte match; coding
        // validity adds exact coded, systematic and parity bytes; FEC input validity further needs
        // the systematic bytes to equal the FEC input and Fb2SchmalbandBlockCodec.PruefeBlock to
        // accept the source block.
        var interleaverGueltig = loopbackBlock.IstGueltig &&
                                 interleaverByteFehler == 0 &&
                                 interleaverBytesVorFec.SequenceEqual(fecBlock.InterleaverBytes);
        var codierungGueltig = interleaverGueltig &&
                               codierteByteFehler == 0 &&
                               systematischeByteFehler == 0 &&
                               paritaetsByteFehler == 0 &&
                               codierteBytes.SequenceEqual(fecBlock.CodierteBytes);
        var fecEingangGueltig = codierungGueltig &&
                                systematischeBytes.SequenceEqual(fecBlock.QuellBlock.FecEingangBytes) &&
                                Fb2SchmalbandBlockCodec.PruefeBlock(fecBlock.QuellBlock);
        // Both checksums are taken over the rebuilt bytes, not the reference arrays.
        var interleaverPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(interleaverBytesVorFec);
        var codiertePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(codierteBytes);
        return new Fb2SchmalbandLoopbackDatenBlock(
            loopbackBlock,
            interleaverBytesVorFec,
            codierteBytes,
            systematischeBytes,
            paritaetsBytes,
            symbolBlock.GesamtBits,
            interleaverByteFehler,
            codierteByteFehler,
            systematischeByteFehler,
            paritaetsByteFehler,
            interleaverGueltig,
            codierungGueltig,
            fecEingangGueltig,
            interleaverGueltig && codierungGueltig && fecEingangGueltig,
            interleaverPruefsumme,
            codiertePruefsumme,
            BerechneBlockPruefsumme(
                interleaverPruefsumme,
                codiertePruefsumme,
                systematischeBytes,
                paritaetsBytes,
                interleaverByteFehler,
                codierteByteFehler,
                systematischeByteFehler,
                paritaetsByteFehler,
                fecEingangGueltig));
    }

    /// <summary>
    /// Consumes loopback segments in order across all groups and their symbols. The buffer holds
    /// GesamtBits rounded up to whole bytes, for example 13 bits give 2 bytes, and starts zeroed;
    /// if segments run out, the partly filled buffer is returned.
    /// </summary>
    private static byte[] ErzeugeInterleaverBytesAusLoopback(
        Fb2SchmalbandSymbolBlock symbolBlock,
        Fb2SchmalbandLoopbackBlock loopbackBlock)
    {
        var daten = new byte[(symbolBlock.GesamtBits + 7) / 8];
        var segmentIndex = 0;
        foreach (var gruppe in symbolBlock.Gruppen)
        {
            for (var symbolIndex = 0; symbolIndex < gruppe.SymbolAnzahl; symbolIndex++)
            {
                if (segmentIndex >= loopbackBlock.Segmente.Count)
                {
                    return daten;
                }

                var loopbackSegment = loopbackBlock.Segmente[segmentIndex++];
                var punkt = loopbackSegment.QuellSegment.QuellSegment.QuellPunkt;
                // A segment with another modulation or symbol index is still consumed but writes
                // nothing, leaving zero bits in that slot, and later segments are not realigned.
                if (punkt.Modulation != gruppe.Modulation || punkt.SymbolIndex != symbolIndex)
                {
                    continue;
                }

                SchreibeSymbolwert(daten, gruppe, symbolIndex, loopbackSegment.ErmittelterSymbolwert);
            }
        }

        return daten;
    }

    private static void SchreibeSymbolwert(
        byte[] daten,
        Fb2SchmalbandSymbolgruppe gruppe,
        int symbolIndex,
        byte symbolwert)
    {
        // Writes the symbol MSB first from StartBit + symbolIndex·BitsProSymbol, buffer bit 0
        // being the top bit of byte 0. Example: StartBit 8, 2 bits per symbol, symbolIndex 3,
        // value 2 (binary 10) sets bit 14, which is 0x02 in byte 1, and leaves bit 15 clear. Bits
        // beyond StartBit + BitAnzahl are dropped, and since bits are only ORed in, the buffer
        // must start zeroed.
        for (var bitIndex = 0; bitIndex < gruppe.BitsProSymbol; bitIndex++)
        {
            var bit = gruppe.StartBit + symbolIndex * gruppe.BitsProSymbol + bitIndex;
            if (bit >= gruppe.StartBit + gruppe.BitAnzahl)
            {
                return;
            }

            if (((symbolwert >> (gruppe.BitsProSymbol - bitIndex - 1)) & 0x01) == 1)
            {
                daten[bit / 8] |= (byte)(1 << (7 - (bit % 8)));
            }
        }
    }

    private static int ZaehleByteFehler(byte[] links, byte[] rechts)
    {
        // Counts differing positions plus every position present in only one array. Example: [1,
        // 2, 3] against [1, 5] gives 2, one mismatch and one missing byte.
        var maximum = Math.Max(links.Length, rechts.Length);
        var fehler = 0;
        for (var index = 0; index < maximum; index++)
        {
            var linksWert = index < links.Length ? links[index] : (byte)0;
            var rechtsWert = index < rechts.Length ? rechts[index] : (byte)0;
            if (index >= links.Length || index >= rechts.Length || linksWert != rechtsWert)
            {
                fehler++;
            }
        }

        return fehler;
    }

    /// <summary>
    /// Covers both stage checksums, CRCs of the systematic and parity arrays, all four error counts
    /// and the FEC input flag, in big-endian form.
    /// </summary>
    private static ushort BerechneBlockPruefsumme(
        ushort interleaverPruefsumme,
        ushort codiertePruefsumme,
        byte[] systematischeBytes,
        byte[] paritaetsBytes,
        int interleaverByteFehler,
        int codierteByteFehler,
        int systematischeByteFehler,
        int paritaetsByteFehler,
        bool fecEingangGueltig)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, interleaverPruefsumme);
        SchreibeUInt16(daten, codiertePruefsumme);
        SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(systematischeBytes));
        SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(paritaetsBytes));
        SchreibeInt32(daten, interleaverByteFehler);
        SchreibeInt32(daten, codierteByteFehler);
        SchreibeInt32(daten, systematischeByteFehler);
        SchreibeInt32(daten, paritaetsByteFehler);
        daten.Add((byte)(fecEingangGueltig ? 1 : 0));
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static ushort BerechnePlanPruefsumme(
        IReadOnlyList<Fb2SchmalbandLoopbackDatenBlock> bloecke,
        int fehlerhafteBytes,
        int gueltigeBloecke)
    {
        var daten = new List<byte>();
        // Block count and totals come first, then each block checksum in plan order, so reordering
        // blocks changes the result.
        SchreibeInt32(daten, bloecke.Count);
        SchreibeInt32(daten, fehlerhafteBytes);
        SchreibeInt32(daten, gueltigeBloecke);
        foreach (var block in bloecke)
        {
            SchreibeUInt16(daten, block.RueckabbildungPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        // Same big-endian layout as in Fb2SchmalbandLoopback, high byte first.
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        // Big-endian two's-complement bytes, so negative counts write their high 0xff bytes first.
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
