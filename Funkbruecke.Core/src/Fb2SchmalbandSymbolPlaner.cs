/*
 * Splits the bits of each interleaved FEC block into a DBPSK group at 1 bit per symbol, which
 * covers a header-sized prefix, and a QPSK group at 2 bits per symbol for the rest. It also checks
 * such blocks by building them again. ErzeugeSymbolplan maps every block and sums the bits and
 * symbols; the duration is total symbols divided by the profile's symbol rate. PruefeSymbolblock
 * first checks the source block with Fb2SchmalbandFecInterleaver.PruefeLaborblock, which in turn
 * checks the block below it.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Reiner Laborplan für DBPSK/QPSK-Symbole aus FB2-SB-R-FEC-Blöcken.
/// </summary>
public static class Fb2SchmalbandSymbolPlaner
{
    /// <summary>
    /// Erzeugt aus geprüften FB2-SB-R-FEC-Blöcken einen deterministischen DBPSK/QPSK-Symbolplan.
    /// </summary>
    public static Fb2SchmalbandSymbolPlan ErzeugeSymbolplan(Fb2SchmalbandFecErgebnis fecErgebnis)
    {
        ArgumentNullException.ThrowIfNull(fecErgebnis);

        if (fecErgebnis.Bloecke.Count == 0)
        {
            throw new ArgumentException("Der SB-R-Symbolplan benötigt mindestens einen FEC-Block.", nameof(fecErgebnis));
        }

        var bloecke = fecErgebnis.Bloecke.Select(block => ErzeugeSymbolblock(fecErgebnis.Profil, block)).ToArray();

        return new Fb2SchmalbandSymbolPlan(
            fecErgebnis.Profil,
            fecErgebnis.Sequenznummer,
            bloecke,
            bloecke.Sum(block => block.GesamtBits),
            bloecke.Sum(block => block.SymbolAnzahl),
            fecErgebnis.Profil.SymbolrateBaud,
            bloecke.Sum(block => block.SymbolAnzahl) / (double)Math.Max(1, fecErgebnis.Profil.SymbolrateBaud));
    }

    /// <summary>
    /// Prüft einen SB-R-Symbolblock gegen den wiederholbaren QPSK/DBPSK-Laborplan.
    /// </summary>
    public static bool PruefeSymbolblock(Fb2SchmalbandProfilDefinition profil, Fb2SchmalbandSymbolBlock block)
    {
        if (block is null ||
            block.Gruppen is null ||
            !Fb2SchmalbandFecInterleaver.PruefeLaborblock(profil, block.QuellBlock))
        {
            return false;
        }

        // Rebuilding goes through ErzeugeSymbolblock, which checks the FEC block once more. The
        // stored counts, the send time (within 1e-6) and each group must then match.
        var erwartet = ErzeugeSymbolblock(profil, block.QuellBlock);

        if (block.GesamtBits != erwartet.GesamtBits ||
            block.SymbolAnzahl != erwartet.SymbolAnzahl ||
            Math.Abs(block.SendezeitSekunden - erwartet.SendezeitSekunden) > 0.000001 ||
            block.Gruppen.Count != erwartet.Gruppen.Count)
        {
            return false;
        }

        for (var index = 0; index < block.Gruppen.Count; index++)
        {
            if (!PruefeGruppe(block.Gruppen[index], erwartet.Gruppen[index]))
            {
                return false;
            }
        }

        return true;
    }

    private static Fb2SchmalbandSymbolBlock ErzeugeSymbolblock(Fb2SchmalbandProfilDefinition profil, Fb2SchmalbandFecBlock block)
    {
        if (!Fb2SchmalbandFecInterleaver.PruefeLaborblock(profil, block))
        {
            throw new ArgumentException("Der SB-R-Symbolplan kann nur gültige FEC-Blöcke planen.", nameof(block));
        }

        var bits = block.InterleaverBits;
        // The DBPSK prefix is the larger of 32 bits and the profile's header bits, capped at the
        // block length and rounded down to whole bytes. If that leaves 0 bits, it takes up to 8
        // bits instead. Examples: 45 header bits in a 200-bit block give 40; a 12-bit block gives
        // 8; a 5-bit block rounds down to 0 and falls back to 5.
        var kopfBits = Math.Min(bits, Math.Max(32, profil.KopfBitsJeBlock));
        kopfBits -= kopfBits % 8;

        if (kopfBits <= 0)
        {
            kopfBits = Math.Min(bits, 8);
        }

        var gruppen = new List<Fb2SchmalbandSymbolgruppe>(2)
        {
            ErzeugeGruppe(
                block.InterleaverBytes,
                Fb2SchmalbandSymbolModulation.Dbpsk,
                "DBPSK",
                "robuster Blockstart für Synchronisation und Kopfanteile",
                0,
                kopfBits)
        };

        var qpskBits = bits - kopfBits;

        // A block fully covered by the prefix has only the DBPSK group.
        if (qpskBits > 0)
        {
            gruppen.Add(ErzeugeGruppe(
                block.InterleaverBytes,
                Fb2SchmalbandSymbolModulation.Qpsk,
                "QPSK",
                "schneller Nutzteil des verschachtelten Blocks",
                kopfBits,
                qpskBits));
        }

        var gesamtSymbole = gruppen.Sum(gruppe => gruppe.SymbolAnzahl);

        return new Fb2SchmalbandSymbolBlock(
            block,
            gruppen,
            bits,
            gesamtSymbole,
            gesamtSymbole / (double)Math.Max(1, profil.SymbolrateBaud));
    }

    private static Fb2SchmalbandSymbolgruppe ErzeugeGruppe(
        byte[] daten,
        Fb2SchmalbandSymbolModulation modulation,
        string kurzname,
        string rolle,
        int startBit,
        int bitAnzahl)
    {
        var bitsProSymbol = modulation == Fb2SchmalbandSymbolModulation.Dbpsk ? 1 : 2;
        // The symbol count rounds up. Bits are read most significant first, and bits past the end
        // of the group are filled with 0. Example: a 5-bit QPSK group gives 3 symbols, and if its
        // fifth bit is 1, the last symbol is 2 (binary 10).
        var symbolAnzahl = (int)Math.Ceiling(bitAnzahl / (double)bitsProSymbol);
        var symbolwerte = new byte[symbolAnzahl];

        for (var symbolIndex = 0; symbolIndex < symbolwerte.Length; symbolIndex++)
        {
            byte symbol = 0;

            for (var bitPosition = 0; bitPosition < bitsProSymbol; bitPosition++)
            {
                symbol <<= 1;

                var bitIndex = startBit + symbolIndex * bitsProSymbol + bitPosition;

                if (bitIndex < startBit + bitAnzahl && LeseBit(daten, bitIndex))
                {
                    symbol |= 1;
                }
            }

            symbolwerte[symbolIndex] = symbol;
        }

        return new Fb2SchmalbandSymbolgruppe(
            modulation,
            kurzname,
            rolle,
            startBit,
            bitAnzahl,
            bitsProSymbol,
            symbolAnzahl,
            symbolwerte,
            FunkbrueckePaketCodec.Crc16Ccitt(symbolwerte));
    }

    /// <summary>
    /// The checksum is recomputed over the stored symbol values as well as compared, so edited
    /// values that still carry an old checksum fail.
    /// </summary>
    private static bool PruefeGruppe(Fb2SchmalbandSymbolgruppe links, Fb2SchmalbandSymbolgruppe rechts)
    {
        return links.Modulation == rechts.Modulation &&
               links.Kurzname == rechts.Kurzname &&
               links.Rolle == rechts.Rolle &&
               links.StartBit == rechts.StartBit &&
               links.BitAnzahl == rechts.BitAnzahl &&
               links.BitsProSymbol == rechts.BitsProSymbol &&
               links.SymbolAnzahl == rechts.SymbolAnzahl &&
               links.SymbolPruefsumme == FunkbrueckePaketCodec.Crc16Ccitt(links.Symbolwerte) &&
               links.SymbolPruefsumme == rechts.SymbolPruefsumme &&
               links.Symbolwerte.SequenceEqual(rechts.Symbolwerte);
    }

    /// <summary>
    /// Bit index 0 is the most significant bit of byte 0. Example: bit index 10 reads byte 1 at bit
    /// position 5.
    /// </summary>
    private static bool LeseBit(byte[] daten, int bitIndex)
    {
        var byteIndex = bitIndex / 8;
        var bitPosition = 7 - (bitIndex % 8);

        return ((daten[byteIndex] >> bitPosition) & 1) == 1;
    }
}
