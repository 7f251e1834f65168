/*
 * Builds a diagnostic byte back-channel plan from a controlled demapper diagnosis. Evaluable
 * demapper groups are bundled per block index, and their expected and decided bits are packed
 * MSB-first into bytes. Bit and byte deviations are counted per block and then summed for the
 * plan. Each block and the plan carry a CRC over a fixed big-endian serialization of their fields,
 * and the plan CRC chains in the source plan's checksum and every block checksum. ErzeugePlan
 * produces such a plan, and PruefePlan recomputes the aggregates and both checksum levels to
 * reject an imported plan whose counts, texts or blocks no longer match. The release flag is
 * always false, and the messages state that no productive handover happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Prüft kontrollierte Demapper-Bits auf einen deterministischen Labor-Byterückkanal, ohne Nutzdatenübergabe.
/// </summary>
public static class Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseCodec
{
    /// <summary>
    /// Bildet eine fail-closed Byte- und Bitgrenze gegen die kontrollierte Demapperdiagnose.
    /// </summary>
    public static Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan ErzeugePlan(Fb2SchmalbandAudioRxDemapperDiagnosePlan demapperDiagnose)
    {
        ArgumentNullException.ThrowIfNull(demapperDiagnose);

        // Blocks are only built when the source diagnosis is evaluable; otherwise the plan has
        // zero blocks, all sums are 0 and the average reliability falls back to 0.
        var bloecke = demapperDiagnose.IstAuswertbar ? ErzeugeBloecke(demapperDiagnose) : [];
        var auswertbareBloecke = bloecke.Count(block => block.IstAuswertbar);
        var bitAnzahl = bloecke.Sum(block => block.BitAnzahl);
        var byteAnzahl = bloecke.Sum(block => block.ByteAnzahl);
        var byteTreffer = bloecke.Sum(block => block.ByteTreffer);
        var byteAbweichungen = bloecke.Sum(block => block.ByteAbweichungen);
        var bitAbweichungen = bloecke.Sum(block => block.BitAbweichungen);
        // The average is taken over evaluable blocks only and rounded with Math.Round's default
        // midpoint-to-even rule, so block averages of 50 and 51 give 50.5, which rounds to 50.
        // PruefePlan must compute it the same way or the comparison fails.
        var mittlereZuverlaessigkeit = auswertbareBloecke == 0
            ? 0
            : (int)Math.Round(bloecke.Where(block => block.IstAuswertbar).Average(block => block.MittlereZuverlaessigkeitProzent));
        // The source plan's own validity is checked here and again in PruefePlan, so a plan built
        // on a rejected demapper diagnosis is marked invalid but still returned.
        var quellplanGueltig = Fb2SchmalbandAudioRxDemapperDiagnoseCodec.PruefePlan(demapperDiagnose);
        var auswertbar = demapperDiagnose.IstAuswertbar && auswertbareBloecke > 0;
        // The release flag is fixed to false and stored as IstFreigegeben; it is also part of the
        // plan checksum.
        var fehlerfrei = false;
        // An empty block list counts as valid on its own, so then only the source plan's check
        // decides.
        var istGueltig = quellplanGueltig && (bloecke.Length == 0 || bloecke.All(PruefeBlock));
        // The message text goes into the plan checksum, so any change to its wording or number
        // formatting changes the checksum of newly built plans.
        var meldung = ErzeugeMeldung(demapperDiagnose, auswertbar, bloecke.Length, auswertbareBloecke, bitAnzahl, byteAnzahl, byteTreffer, byteAbweichungen, bitAbweichungen);
        var naechsteAktion = ErzeugeNaechsteAktion(demapperDiagnose, auswertbar, bitAbweichungen);

        return new Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan(
            demapperDiagnose,
            bloecke,
            bloecke.Length,
            auswertbareBloecke,
            bitAnzahl,
            byteAnzahl,
            byteTreffer,
            byteAbweichungen,
            bitAbweichungen,
            mittlereZuverlaessigkeit,
            auswertbar,
            fehlerfrei,
            istGueltig,
            meldung,
            naechsteAktion,
            BerechnePlanPruefsumme(demapperDiagnose, bloecke, bloecke.Length, auswertbareBloecke, bitAnzahl, byteAnzahl, byteTreffer, byteAbweichungen, bitAbweichungen, mittlereZuverlaessigkeit, auswertbar, fehlerfrei, istGueltig, meldung, naechsteAktion));
    }

    /// <summary>
    /// Prüft einen importierten Byterückkanal gegen Quellplan und Prüfsummen ohne Werkzeuglogik.
    /// </summary>
    public static bool PruefePlan(Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan plan)
    {
        // Null plan parts are rejected before any aggregation, so the LINQ calls below never run
        // on null.
        if (plan is null || plan.QuellPlan is null || plan.Bloecke is null)
        {
            return false;
        }

        // Int32 sums in LINQ are checked, so very large block counts raise OverflowException,
        // which the filter below turns into false.
        try
        {
            var auswertbareBloecke = plan.Bloecke.Count(block => block.IstAuswertbar);
            var bitAnzahl = plan.Bloecke.Sum(block => block.BitAnzahl);
            var byteAnzahl = plan.Bloecke.Sum(block => block.ByteAnzahl);
            var byteTreffer = plan.Bloecke.Sum(block => block.ByteTreffer);
            var byteAbweichungen = plan.Bloecke.Sum(block => block.ByteAbweichungen);
            var bitAbweichungen = plan.Bloecke.Sum(block => block.BitAbweichungen);
            var mittlereZuverlaessigkeit = auswertbareBloecke == 0
                ? 0
                : (int)Math.Round(plan.Bloecke.Where(block => block.IstAuswertbar).Average(block => block.MittlereZuverlaessigkeitProzent));
            // The checksum is recomputed from the plan's stored fields, not from freshly derived
            // ones. Message, next action and the flags are not re-derived, so they are bound only
            // through this checksum.
            var erwartetePlanPruefsumme = BerechnePlanPruefsumme(plan.QuellPlan, plan.Bloecke, plan.BlockAnzahl, plan.AuswertbareBloecke, plan.BitAnzahl, plan.ByteAnzahl, plan.ByteTreffer, plan.ByteAbweichungen, plan.BitAbweichungen, plan.MittlereZuverlaessigkeitProzent, plan.IstAuswertbar, plan.IstFreigegeben, plan.IstGueltig, plan.Meldung, plan.NaechsteAktion);

            // Each stored aggregate must equal the value recomputed from the blocks. Each block
            // must match its own checksum, and the source demapper plan must pass its own check.
            return plan.BlockAnzahl == plan.Bloecke.Count
                && plan.AuswertbareBloecke == auswertbareBloecke
                && plan.BitAnzahl == bitAnzahl
                && plan.ByteAnzahl == byteAnzahl
                && plan.ByteTreffer == byteTreffer
                && plan.ByteAbweichungen == byteAbweichungen
                && plan.BitAbweichungen == bitAbweichungen
                && plan.MittlereZuverlaessigkeitProzent == mittlereZuverlaessigkeit
                && plan.PlanPruefsumme == erwartetePlanPruefsumme
                && plan.Bloecke.All(PruefeBlock)
                && Fb2SchmalbandAudioRxDemapperDiagnoseCodec.PruefePlan(plan.QuellPlan);
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
        {
            // Only argument, format and overflow errors count as a failed check; any other
            // exception propagates to the caller.
            return false;
        }
    }

    /// <summary>
    /// Produces one block per distinct BlockIndex of the evaluable demapper groups, in ascending
    /// index order; this order feeds the plan checksum.
    /// </summary>
    private static Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock[] ErzeugeBloecke(Fb2SchmalbandAudioRxDemapperDiagnosePlan demapperDiagnose)
    {
        return demapperDiagnose.Gruppen
            .Where(gruppe => gruppe.IstAuswertbar)
            .GroupBy(gruppe => gruppe.BlockIndex)
            .OrderBy(gruppe => gruppe.Key)
            .Select(ErzeugeBlock)
            .ToArray();
    }

    /// <summary>
    /// Each block concatenates the bits of its groups in soft-bit order. It packs them into bytes,
    /// counts matches and deviations, and seals the result with two content CRCs and one block CRC.
    /// </summary>
    private static Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock ErzeugeBlock(IGrouping<int, Fb2SchmalbandAudioRxDemapperGruppenDiagnose> blockGruppe)
    {
        // Sorting by StartSoftbitIndex makes the bit order independent of the order of groups in
        // the source; a GroupBy group is never empty, so gruppen[0] exists.
        var gruppen = blockGruppe.OrderBy(gruppe => gruppe.StartSoftbitIndex).ToArray();
        var erwarteteBits = gruppen.SelectMany(gruppe => gruppe.ErwarteteBits).ToArray();
        var entschiedeneBits = gruppen.SelectMany(gruppe => gruppe.EntschiedeneBits).ToArray();
        var startSoftbitIndex = gruppen[0].StartSoftbitIndex;
        // Bit and byte counts use the longer of both sequences, so a length mismatch shows up as
        // deviations instead of being cut off.
        var bitAnzahl = Math.Max(erwarteteBits.Length, entschiedeneBits.Length);
        var erwarteteBytes = PackeBitsZuBytes(erwarteteBits);
        var entschiedeneBytes = PackeBitsZuBytes(entschiedeneBits);
        var byteAnzahl = Math.Max(erwarteteBytes.Length, entschiedeneBytes.Length);
        var byteTreffer = ZaehleByteTreffer(erwarteteBytes, entschiedeneBytes);
        // Extra bytes in the longer array count as deviations: with 3 expected bytes, 2 decided
        // bytes and 2 matches, this gives 3 - 2 = 1.
        var byteAbweichungen = Math.Max(erwarteteBytes.Length, entschiedeneBytes.Length) - byteTreffer;
        var bitAbweichungen = ZaehleBitAbweichungen(erwarteteBits, entschiedeneBits);
        var mittlereZuverlaessigkeit = gruppen.Length == 0
            ? 0
            : (int)Math.Round(gruppen.Average(gruppe => gruppe.MittlereZuverlaessigkeitProzent));
        // A block is evaluable as soon as both sides have bits, even if their lengths differ;
        // validity below is stricter.
        var istAuswertbar = gruppen.Length > 0 && erwarteteBits.Length > 0 && entschiedeneBits.Length > 0;
        // Validity additionally requires equal bit lengths and bit values of only 0 or 1.
        // PackeBitsZuBytes maps any other value to a 0 bit, so without BitsSindGueltig such input
        // would go unnoticed in the bytes.
        var istGueltig = gruppen.Length > 0
            && gruppen.All(gruppe => gruppe.IstGueltig)
            && erwarteteBits.Length == entschiedeneBits.Length
            && BitsSindGueltig(erwarteteBits)
            && BitsSindGueltig(entschiedeneBits)
            && erwarteteBytes.Length == entschiedeneBytes.Length;
        // These CRCs cover only the packed bytes of each side, so equal bytes give equal values
        // and a quick comparison of both sides.
        var erwartetePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(erwarteteBytes);
        var entschiedenePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(entschiedeneBytes);

        return new Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock(
            blockGruppe.Key,
            startSoftbitIndex,
            bitAnzahl,
            byteAnzahl,
            erwarteteBytes,
            entschiedeneBytes,
            byteTreffer,
            byteAbweichungen,
            bitAbweichungen,
            mittlereZuverlaessigkeit,
            istAuswertbar,
            istGueltig,
            erwartetePruefsumme,
            entschiedenePruefsumme,
            BerechneBlockPruefsumme(blockGruppe.Key, startSoftbitIndex, bitAnzahl, byteAnzahl, erwarteteBytes, entschiedeneBytes, byteTreffer, byteAbweichungen, bitAbweichungen, mittlereZuverlaessigkeit, istAuswertbar, istGueltig, erwartetePruefsumme, entschiedenePruefsumme));
    }

    /// <summary>
    /// Checks a block only against its own checksum; the counts are not re-derived from the bytes
    /// here.
    /// </summary>
    private static bool PruefeBlock(Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock block)
    {
        if (block.ErwarteteBytes is null || block.EntschiedeneBytes is null)
        {
            return false;
        }

        return block.BlockPruefsumme == BerechneBlockPruefsumme(block.BlockIndex, block.StartSoftbitIndex, block.BitAnzahl, block.ByteAnzahl, block.ErwarteteBytes, block.EntschiedeneBytes, block.ByteTreffer, block.ByteAbweichungen, block.BitAbweichungen, block.MittlereZuverlaessigkeitProzent, block.IstAuswertbar, block.IstGueltig, block.ErwartetePruefsumme, block.EntschiedenePruefsumme);
    }

    /// <summary>
    /// Compares two block lists field by field, including the byte contents, and returns false at
    /// the first difference or on differing list lengths.
    /// </summary>
    private static bool BloeckeSindGleich(IReadOnlyList<Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock> links, IReadOnlyList<Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock> rechts)
    {
        if (links.Count != rechts.Count)
        {
            return false;
        }

        for (var index = 0; index < links.Count; index++)
        {
            var linksBlock = links[index];
            var rechtsBlock = rechts[index];

            // SequenceEqual throws on a null byte array, so both lists must hold blocks with
            // non-null byte arrays.
            if (linksBlock.BlockIndex != rechtsBlock.BlockIndex
                || linksBlock.StartSoftbitIndex != rechtsBlock.StartSoftbitIndex
                || linksBlock.BitAnzahl != rechtsBlock.BitAnzahl
                || linksBlock.ByteAnzahl != rechtsBlock.ByteAnzahl
                || linksBlock.ByteTreffer != rechtsBlock.ByteTreffer
                || linksBlock.ByteAbweichungen != rechtsBlock.ByteAbweichungen
                || linksBlock.BitAbweichungen != rechtsBlock.BitAbweichungen
                || linksBlock.MittlereZuverlaessigkeitProzent != rechtsBlock.MittlereZuverlaessigkeitProzent
                || linksBlock.IstAuswertbar != rechtsBlock.IstAuswertbar
                || linksBlock.IstGueltig != rechtsBlock.IstGueltig
                || linksBlock.ErwartetePruefsumme != rechtsBlock.ErwartetePruefsumme
                || linksBlock.EntschiedenePruefsumme != rechtsBlock.EntschiedenePruefsumme
                || linksBlock.BlockPruefsumme != rechtsBlock.BlockPruefsumme
                || !linksBlock.ErwarteteBytes.SequenceEqual(rechtsBlock.ErwarteteBytes)
                || !linksBlock.EntschiedeneBytes.SequenceEqual(rechtsBlock.EntschiedeneBytes))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The checks run in a fixed order: an invalid source locks the result, a non-evaluable source
    /// waits, a plan without evaluable blocks waits, and only then the full summary is built.
    /// </summary>
    private static string ErzeugeMeldung(Fb2SchmalbandAudioRxDemapperDiagnosePlan demapperDiagnose, bool istAuswertbar, int blockAnzahl, int auswertbareBloecke, int bitAnzahl, int byteAnzahl, int byteTreffer, int byteAbweichungen, int bitAbweichungen)
    {
        if (!demapperDiagnose.IstGueltig)
        {
            return "Datenrücklaufdiagnose gesperrt: Demapperdiagnose ist nicht prüfbar.";
        }

        if (!demapperDiagnose.IstAuswertbar)
        {
            return "Datenrücklaufdiagnose wartet: kontrollierte Demappergruppen sind noch nicht auswertbar.";
        }

        if (!istAuswertbar)
        {
            return $"Datenrücklaufdiagnose wartet: aus {bitAnzahl:N0} Bit(s) konnten noch keine Byte-Kandidaten gebildet werden.";
        }

        // The N0 format uses the current culture's group separator, so the same counts can give
        // different texts, and different plan checksums, under different cultures.
        return $"Datenrücklaufdiagnose geprüft: {auswertbareBloecke:N0}/{blockAnzahl:N0} Block(e), {byteTreffer:N0}/{byteAnzahl:N0} Byte-Kandidat(en) wie Laborreferenz, {bitAbweichungen:N0} Bitabweichung(en), {byteAbweichungen:N0} Byteabweichung(en); keine produktive RX-Freigabe.";
    }

    /// <summary>
    /// Picks the follow-up step: the source's own step while it is not evaluable, a recheck when no
    /// block is evaluable, a comparison when bits deviate, and otherwise the next controlled step.
    /// </summary>
    private static string ErzeugeNaechsteAktion(Fb2SchmalbandAudioRxDemapperDiagnosePlan demapperDiagnose, bool istAuswertbar, int bitAbweichungen)
    {
        // Only evaluability is checked here, not validity, so an invalid but evaluable source gets
        // one of the messages below.
        if (!demapperDiagnose.IstAuswertbar)
        {
            return demapperDiagnose.NaechsteAktion;
        }

        if (!istAuswertbar)
        {
            return "Demappergruppen prüfen und Datenrücklaufdiagnose erneut bilden.";
        }

        if (bitAbweichungen != 0)
        {
            return "Byteabweichungen mit RSD-Gruppen, Softbits und Symbolentscheidungen vergleichen; keine produktive Übergabe.";
        }

        return "Nächster Schritt: Diagnosebytes kontrolliert in FEC- und Nutzdatenrückgewinnung spiegeln; produktive Übergabe bleibt gesperrt.";
    }

    /// <summary>
    /// Packs bits MSB-first, where only the value 1 sets a bit: bits 1,0,1 give 0xA0, and 9 bits
    /// give 2 bytes with the ninth bit at the top of the second byte.
    /// </summary>
    private static byte[] PackeBitsZuBytes(IReadOnlyList<byte> bits)
    {
        // Rounds up to whole bytes, so 0 bits give an empty array and a trailing partial byte is
        // padded with zero bits.
        var bytes = new byte[(bits.Count + 7) / 8];

        for (var index = 0; index < bits.Count; index++)
        {
            if (bits[index] == 1)
            {
                var byteIndex = index / 8;
                // Index 0 maps to shift 7 and index 7 to shift 0, so the first bit lands in the
                // highest bit of each byte.
                var shift = 7 - (index % 8);
                bytes[byteIndex] |= (byte)(1 << shift);
            }
        }

        return bytes;
    }

    /// <summary>
    /// Returns true for an empty sequence, so the length checks in ErzeugeBlock decide for empty
    /// input.
    /// </summary>
    private static bool BitsSindGueltig(IEnumerable<byte> bits)
    {
        return bits.All(bit => bit is 0 or 1);
    }

    /// <summary>
    /// Compares only the common prefix of both arrays; surplus bytes are not counted here but as
    /// deviations by the caller.
    /// </summary>
    private static int ZaehleByteTreffer(byte[] erwarteteBytes, byte[] entschiedeneBytes)
    {
        return Enumerable.Range(0, Math.Min(erwarteteBytes.Length, entschiedeneBytes.Length))
            .Count(index => erwarteteBytes[index] == entschiedeneBytes[index]);
    }

    /// <summary>
    /// Every position beyond the shorter sequence counts as a deviation: 10 expected and 8 decided
    /// bits with one mismatch give 1 + 2 = 3.
    /// </summary>
    private static int ZaehleBitAbweichungen(byte[] erwarteteBits, byte[] entschiedeneBits)
    {
        var bitAnzahl = Math.Max(erwarteteBits.Length, entschiedeneBits.Length);
        var abweichungen = 0;

        for (var index = 0; index < bitAnzahl; index++)
        {
            var erwartet = index < erwarteteBits.Length ? erwarteteBits[index] : (byte)0;
            var entschieden = index < entschiedeneBits.Length ? entschiedeneBits[index] : (byte)0;

            // Missing positions are counted explicitly, because the padding value 0 would
            // otherwise hide a missing 0 bit.
            if (index >= erwarteteBits.Length || index >= entschiedeneBits.Length || erwartet != entschieden)
            {
                abweichungen++;
            }
        }

        return abweichungen;
    }

    /// <summary>
    /// Serializes all block fields big-endian in a fixed order and returns their CRC, so changing
    /// the order or adding a field changes every block checksum.
    /// </summary>
    private static ushort BerechneBlockPruefsumme(int blockIndex, int startSoftbitIndex, int bitAnzahl, int byteAnzahl, byte[] erwarteteBytes, byte[] entschiedeneBytes, int byteTreffer, int byteAbweichungen, int bitAbweichungen, int mittlereZuverlaessigkeit, bool istAuswertbar, bool istGueltig, ushort erwartetePruefsumme, ushort entschiedenePruefsumme)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, blockIndex);
        SchreibeInt32(daten, startSoftbitIndex);
        SchreibeInt32(daten, bitAnzahl);
        SchreibeInt32(daten, byteAnzahl);
        // Each byte array is preceded by its length, so moving a byte from the expected to the
        // decided array still changes the serialized stream.
        SchreibeInt32(daten, erwarteteBytes.Length);
        daten.AddRange(erwarteteBytes);
        SchreibeInt32(daten, entschiedeneBytes.Length);
        daten.AddRange(entschiedeneBytes);
        SchreibeInt32(daten, byteTreffer);
        SchreibeInt32(daten, byteAbweichungen);
        SchreibeInt32(daten, bitAbweichungen);
        SchreibeInt32(daten, mittlereZuverlaessigkeit);
        daten.Add(istAuswertbar ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeUInt16(daten, erwartetePruefsumme);
        SchreibeUInt16(daten, entschiedenePruefsumme);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Serializes the plan fields in a fixed order and then appends every block checksum in block
    /// order, so reordering blocks changes the plan checksum.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(Fb2SchmalbandAudioRxDemapperDiagnosePlan demapperDiagnose, IReadOnlyList<Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock> bloecke, int blockAnzahl, int auswertbareBloecke, int bitAnzahl, int byteAnzahl, int byteTreffer, int byteAbweichungen, int bitAbweichungen, int mittlereZuverlaessigkeit, bool istAuswertbar, bool istFreigegeben, bool istGueltig, string meldung, string naechsteAktion)
    {
        var daten = new List<byte>();
        // Chaining the source plan's checksum ties this plan to exactly one demapper diagnosis.
        SchreibeUInt16(daten, demapperDiagnose.PlanPruefsumme);
        SchreibeInt32(daten, blockAnzahl);
        SchreibeInt32(daten, auswertbareBloecke);
        SchreibeInt32(daten, bitAnzahl);
        SchreibeInt32(daten, byteAnzahl);
        SchreibeInt32(daten, byteTreffer);
        SchreibeInt32(daten, byteAbweichungen);
        SchreibeInt32(daten, bitAbweichungen);
        SchreibeInt32(daten, mittlereZuverlaessigkeit);
        daten.Add(istAuswertbar ? (byte)1 : (byte)0);
        daten.Add(istFreigegeben ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);

        foreach (var block in bloecke)
        {
            SchreibeUInt16(daten, block.BlockPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Writes UTF-8 text with a 4-byte length prefix; null is written like an empty string, so both
    /// give the same checksum.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Writes big-endian: 0x1234 becomes 0x12 followed by 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Writes the two's-complement value big-endian: 1 becomes 00 00 00 01 and -1 becomes FF FF FF
    /// FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
