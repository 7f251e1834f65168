/*
 * Rebuilds the data path for every symbol block that can be reached through the demapper plan's
 * chain of source plans. Each block's softbits are turned into interleaved bytes, deinterleaved,
 * and split into even-indexed systematic bytes and odd-indexed parity bytes. Every stage is
 * compared with the FEC block that the symbol block was built from. The per-block counts and flags
 * roll up into one plan-level validity flag, a message and a CRC-16 checksum. PruefePlan verifies
 * a plan by rebuilding it from its source demapper plan, so ErzeugePlan must stay deterministic
 * for identical input.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Setzt entdeckte Symbolblöcke wieder in interleaved Bytes,
/// codierte Bytes, systematische Bytes und Parity-Bytes zurück.
/// </summary>
public static class Fb2SchmalbandAudioRxDatenRuecklauf
{
    /// <summary>
    /// Entry point: builds one data block per sample-plan block, then totals the error counts and
    /// valid-block count over all of them. The checksum is computed last because it covers the
    /// message and the block checksums.
    /// </summary>
    public static Fb2SchmalbandAudioRxDatenPlan ErzeugePlan(Fb2SchmalbandAudioRxDemapperPlan demapperPlan)
    {
        ArgumentNullException.ThrowIfNull(demapperPlan);

        // Softbits and groups are looked up per block in ErzeugeDatenblock, so a plan without them
        // is rejected here rather than failing later inside a LINQ query.
        if (demapperPlan.Softbits is null
            || demapperPlan.Gruppen is null)
        {
            throw new ArgumentException(
                "Der SB-R-Audio-RX-Datenrücklauf benötigt einen Demapperplan mit Softbits.",
                nameof(demapperPlan));
        }

        // Throws ArgumentException if any link of the source-plan chain is missing; PruefePlan
        // relies on that exception type to return false.
        var samplePlan = HoleSamplePlan(demapperPlan);

        // Each sample block reaches its symbol block three source levels down, and the data blocks
        // keep the sample plan's block order, which the block-by-block comparison in PruefePlan
        // depends on.
        var bloecke = samplePlan.Bloecke
            .Select(block => block.QuellBlock.QuellBlock.QuellBlock)
            .ToArray()
            .Select(symbolBlock => ErzeugeDatenblock(
                demapperPlan,
                symbolBlock))
            .ToArray();

        var softbitFehler = bloecke.Sum(block => block.SoftbitFehler);
        // One divergent byte can be counted more than once. A wrong coded byte at an even index
        // also counts as a wrong systematic byte, and a wrong interleaved byte usually also yields
        // a wrong coded byte after deinterleaving.
        var fehlerhafteBytes = bloecke.Sum(
            block => block.InterleaverByteFehler
                + block.CodierteByteFehler
                + block.SystematischeByteFehler
                + block.ParitaetsByteFehler);
        var gueltigeBloecke = bloecke.Count(block => block.IstGueltig);
        // An empty block list makes the plan invalid even when the demapper plan is valid and no
        // errors were counted.
        var istGueltig = demapperPlan.IstGueltig
            && bloecke.Length > 0
            && gueltigeBloecke == bloecke.Length
            && softbitFehler == 0
            && fehlerhafteBytes == 0;
        var meldung = istGueltig
            ? $"Audio-RX-Datenrücklauf vorbereitet: {bloecke.Sum(block => block.InterleaverBytes.Length):N0} Interleaverbyte(s), {bloecke.Sum(block => block.SystematischeBytes.Length):N0} FEC-Eingangsbyte(s)."
            : ErzeugeSperrMeldung(
                demapperPlan,
                bloecke.Length,
                softbitFehler,
                fehlerhafteBytes);

        return new Fb2SchmalbandAudioRxDatenPlan(
            demapperPlan,
            bloecke,
            bloecke.Sum(block => block.InterleaverBytes.Length),
            bloecke.Sum(block => block.SystematischeBytes.Length),
            softbitFehler,
            fehlerhafteBytes,
            gueltigeBloecke,
            istGueltig,
            meldung,
            BerechnePlanPruefsumme(
                demapperPlan,
                bloecke,
                softbitFehler,
                fehlerhafteBytes,
                gueltigeBloecke,
                istGueltig,
                meldung));
    }

    /// <summary>
    /// Returns false for a null plan or missing parts instead of throwing. Otherwise it rebuilds
    /// the plan from its own source plan and compares every stored field with the rebuilt one.
    /// </summary>
    public static bool PruefePlan(Fb2SchmalbandAudioRxDatenPlan plan)
    {
        if (plan is null
            || plan.QuellPlan is null
            || plan.Bloecke is null)
        {
            return false;
        }

        try
        {
            // Only ArgumentException, FormatException and OverflowException are turned into false;
            // any other exception from the rebuild propagates to the caller.
            var erwartet = ErzeugePlan(plan.QuellPlan);

            // InterleaverBytes and SystematischeBytes are byte counts here, not arrays. The arrays
            // themselves are compared per block in BloeckeSindGleich.
            return plan.InterleaverBytes == erwartet.InterleaverBytes
                && plan.SystematischeBytes == erwartet.SystematischeBytes
                && plan.SoftbitFehler == erwartet.SoftbitFehler
                && plan.FehlerhafteBytes == erwartet.FehlerhafteBytes
                && plan.GueltigeBloecke == erwartet.GueltigeBloecke
                && plan.IstGueltig == erwartet.IstGueltig
                && plan.Meldung == erwartet.Meldung
                && plan.PlanPruefsumme == erwartet.PlanPruefsumme
                && BloeckeSindGleich(plan.Bloecke, erwartet.Bloecke);
        }
        catch (Exception fehler)
            when (fehler is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }
    /// <summary>
    /// Rebuilds one block and checks it stage by stage. The block index from the FEC block's source
    /// header selects this block's softbits and groups out of the whole demapper plan.
    /// </summary>
    private static Fb2SchmalbandAudioRxDatenBlock ErzeugeDatenblock(
        Fb2SchmalbandAudioRxDemapperPlan demapperPlan,
        Fb2SchmalbandSymbolBlock symbolBlock)
    {
        var fecBlock = symbolBlock.QuellBlock;
        var blockIndex = fecBlock.QuellBlock.Kopf.BlockIndex;

        // Groups are ordered by start softbit index, and this order fixes the order of the group
        // checksums inside the block checksum.
        var softbitGruppen = demapperPlan.Gruppen
            .Where(gruppe => gruppe.BlockIndex == blockIndex)
            .OrderBy(gruppe => gruppe.StartSoftbitIndex)
            .ToArray();

        // Sorting by global index matters because ErzeugeInterleaverBytesAusSoftbits consumes the
        // softbits strictly in array order.
        var softbits = demapperPlan.Softbits
            .Where(softbit => softbit.BlockIndex == blockIndex)
            .OrderBy(softbit => softbit.GlobalerSoftbitIndex)
            .ToArray();

        var interleaverBytes = ErzeugeInterleaverBytesAusSoftbits(
            symbolBlock,
            softbits,
            out var softbitFehler);

        var codierteBytes = Fb2SchmalbandFecInterleaver.EntschachteleBytes(
            interleaverBytes,
            fecBlock.InterleaverSpalten);

        // Even positions are systematic and odd positions are parity; for coded bytes [a, b, c, d]
        // this gives systematic [a, c] and parity [b, d].
        var systematischeBytes = codierteBytes
            .Where((_, index) => index % 2 == 0)
            .ToArray();
        var paritaetsBytes = codierteBytes
            .Where((_, index) => index % 2 == 1)
            .ToArray();

        var interleaverByteFehler = ZaehleByteFehler(
            interleaverBytes,
            fecBlock.InterleaverBytes);
        var codierteByteFehler = ZaehleByteFehler(
            codierteBytes,
            fecBlock.CodierteBytes);
        var systematischeByteFehler = ZaehleByteFehler(
            systematischeBytes,
            fecBlock.SystematischeBytes);
        var paritaetsByteFehler = ZaehleByteFehler(
            paritaetsBytes,
            fecBlock.ParitaetsBytes);

        // More softbits than GesamtBits are allowed, but every one of them, including the surplus
        // ones, must be valid.
        var softbitsGueltig = demapperPlan.IstGueltig
            && softbits.Length >= symbolBlock.GesamtBits
            && softbitFehler == 0
            && softbits.All(softbit => softbit.IstGueltig);
        // Each flag includes the previous one, so a failure at an early stage also clears every
        // later flag.
        var interleaverGueltig = softbitsGueltig
            && interleaverByteFehler == 0
            && interleaverBytes.SequenceEqual(fecBlock.InterleaverBytes);
        var codierungGueltig = interleaverGueltig
            && codierteByteFehler == 0
            && systematischeByteFehler == 0
            && paritaetsByteFehler == 0
            && codierteBytes.SequenceEqual(fecBlock.CodierteBytes);
        var fecEingangGueltig = codierungGueltig
            && systematischeBytes.SequenceEqual(fecBlock.QuellBlock.FecEingangBytes)
            && Fb2SchmalbandBlockCodec.PruefeBlock(fecBlock.QuellBlock);
        // Because fecEingangGueltig already contains the three earlier flags, istGueltig is true
        // exactly when fecEingangGueltig is true.
        var istGueltig = softbitsGueltig
            && interleaverGueltig
            && codierungGueltig
            && fecEingangGueltig;

        var interleaverPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(
            interleaverBytes);
        var codiertePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(
            codierteBytes);
        var ruecklaufPruefsumme = BerechneBlockPruefsumme(
            softbitGruppen,
            interleaverPruefsumme,
            codiertePruefsumme,
            systematischeBytes,
            paritaetsBytes,
            softbitFehler,
            interleaverByteFehler,
            codierteByteFehler,
            systematischeByteFehler,
            paritaetsByteFehler,
            fecEingangGueltig);

        return new Fb2SchmalbandAudioRxDatenBlock(
            symbolBlock,
            softbitGruppen,
            interleaverBytes,
            codierteBytes,
            systematischeBytes,
            paritaetsBytes,
            symbolBlock.GesamtBits,
            softbitFehler,
            interleaverByteFehler,
            codierteByteFehler,
            systematischeByteFehler,
            paritaetsByteFehler,
            softbitsGueltig,
            interleaverGueltig,
            codierungGueltig,
            fecEingangGueltig,
            istGueltig,
            interleaverPruefsumme,
            codiertePruefsumme,
            ruecklaufPruefsumme);
    }

    /// <summary>
    /// Writes one bit per softbit into an MSB-first buffer of ceil(GesamtBits / 8) bytes; for
    /// example, 13 bits give (13 + 7) / 8 = 2 bytes. The softbits are consumed in sequence across
    /// all groups, but each bit lands at its group's StartBit plus its offset, not at the running
    /// softbit index.
    /// </summary>
    private static byte[] ErzeugeInterleaverBytesAusSoftbits(
        Fb2SchmalbandSymbolBlock symbolBlock,
        IReadOnlyList<Fb2SchmalbandAudioRxSoftbit> softbits,
        out int softbitFehler)
    {
        var ergebnis = new byte[(symbolBlock.GesamtBits + 7) / 8];
        softbitFehler = 0;
        var softbitIndex = 0;

        foreach (var symbolgruppe in symbolBlock.Gruppen)
        {
            for (var bitIndex = 0; bitIndex < symbolgruppe.BitAnzahl; bitIndex++)
            {
                // A missing softbit counts one error and leaves its bit at zero, and the loop
                // still walks the remaining bit positions so that every missing bit is counted.
                if (softbitIndex >= softbits.Count)
                {
                    softbitFehler++;
                    continue;
                }

                var softbit = softbits[softbitIndex++];

                // A softbit that fails these checks is still consumed, and its bit is still set if
                // its expected value is 1. Values above 1 count as an error and set nothing, since
                // only the value 1 writes a bit.
                if (!softbit.IstGueltig
                    || softbit.QuellPunkt.ErwarteteModulation != symbolgruppe.Modulation
                    || softbit.ErwarteterBitwert > 1)
                {
                    softbitFehler++;
                }

                if (softbit.ErwarteterBitwert == 1)
                {
                    SchreibeBit(
                        ergebnis,
                        symbolgruppe.StartBit + bitIndex);
                }
            }
        }

        // Leftover softbits beyond the group bit counts are tolerated and add to the error count
        // only when they are invalid.
        softbitFehler += softbits
            .Skip(softbitIndex)
            .Count(softbit => !softbit.IstGueltig);

        return ergebnis;
    }

    /// <summary>
    /// Reports only the first failing reason, in a fixed order. A block that fails only on the
    /// FEC-input check has zero softbit and byte errors, so it falls through to the last message
    /// with a count of 0.
    /// </summary>
    private static string ErzeugeSperrMeldung(
        Fb2SchmalbandAudioRxDemapperPlan demapperPlan,
        int blockAnzahl,
        int softbitFehler,
        int fehlerhafteBytes)
    {
        if (!demapperPlan.IstGueltig)
        {
            return "Audio-RX-Datenrücklauf gesperrt: Demapperplan ist nicht gültig.";
        }

        if (blockAnzahl == 0)
        {
            return "Audio-RX-Datenrücklauf gesperrt: keine Symbolblöcke verfügbar.";
        }

        if (softbitFehler > 0)
        {
            return $"Audio-RX-Datenrücklauf gesperrt: {softbitFehler:N0} Softbit(s) sind nicht verwendbar.";
        }

        return $"Audio-RX-Datenrücklauf gesperrt: {fehlerhafteBytes:N0} Byte(s) weichen vom internen FEC-Referenzpfad ab.";
    }

    private static Fb2SchmalbandSamplePlan HoleSamplePlan(
        Fb2SchmalbandAudioRxDatenPlan plan)
    {
        return HoleSamplePlan(plan.QuellPlan);
    }

    /// <summary>
    /// Any null link in the chain of source plans collapses to null through the ?. operators and is
    /// reported as an ArgumentException.
    /// </summary>
    private static Fb2SchmalbandSamplePlan HoleSamplePlan(
        Fb2SchmalbandAudioRxDemapperPlan demapperPlan)
    {
        var samplePlan = demapperPlan.QuellPlan?.QuellPlan?.QuellAuswertung
            ?.QuellTreffer?.QuellSnapshot
            ?.QuellPlan;

        if (samplePlan is null)
        {
            throw new ArgumentException(
                "Der SB-R-Audio-RX-Datenrücklauf benötigt einen Demapperplan mit Sampleplan.",
                nameof(demapperPlan));
        }

        return samplePlan;
    }

    /// <summary>
    /// Compares the blocks position by position, so the same blocks in a different order count as
    /// unequal. QuellBlock is compared with its type's != operator, and the byte arrays element by
    /// element.
    /// </summary>
    private static bool BloeckeSindGleich(
        IReadOnlyList<Fb2SchmalbandAudioRxDatenBlock> links,
        IReadOnlyList<Fb2SchmalbandAudioRxDatenBlock> rechts)
    {
        if (links.Count != rechts.Count)
        {
            return false;
        }

        for (var index = 0; index < links.Count; index++)
        {
            var linker = links[index];
            var rechter = rechts[index];

            if (linker.QuellBlock != rechter.QuellBlock
                || linker.InterleaverBits != rechter.InterleaverBits
                || linker.SoftbitFehler != rechter.SoftbitFehler
                || linker.InterleaverByteFehler != rechter.InterleaverByteFehler
                || linker.CodierteByteFehler != rechter.CodierteByteFehler
                || linker.SystematischeByteFehler != rechter.SystematischeByteFehler
                || linker.ParitaetsByteFehler != rechter.ParitaetsByteFehler
                || linker.SoftbitsGueltig != rechter.SoftbitsGueltig
                || linker.InterleaverGueltig != rechter.InterleaverGueltig
                || linker.CodierungGueltig != rechter.CodierungGueltig
                || linker.FecEingangGueltig != rechter.FecEingangGueltig
                || linker.IstGueltig != rechter.IstGueltig
                || linker.InterleaverPruefsumme != rechter.InterleaverPruefsumme
                || linker.CodiertePruefsumme != rechter.CodiertePruefsumme
                || linker.RuecklaufPruefsumme != rechter.RuecklaufPruefsumme
                || !linker.InterleaverBytes.SequenceEqual(
                    rechter.InterleaverBytes)
                || !linker.CodierteBytes.SequenceEqual(
                    rechter.CodierteBytes)
                || !linker.SystematischeBytes.SequenceEqual(
                    rechter.SystematischeBytes)
                || !linker.ParitaetsBytes.SequenceEqual(
                    rechter.ParitaetsBytes)
                || !GruppenSindGleich(linker.QuellGruppen, rechter.QuellGruppen))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Like BloeckeSindGleich, this is order-sensitive; ErwarteteBits is compared element by
    /// element.
    /// </summary>
    private static bool GruppenSindGleich(
        IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> links,
        IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> rechts)
    {
        if (links.Count != rechts.Count)
        {
            return false;
        }

        for (var index = 0; index < links.Count; index++)
        {
            var linker = links[index];
            var rechter = rechts[index];

            if (linker.BlockIndex != rechter.BlockIndex
                || linker.Modulation != rechter.Modulation
                || linker.StartSoftbitIndex != rechter.StartSoftbitIndex
                || linker.SoftbitAnzahl != rechter.SoftbitAnzahl
                || linker.SymbolAnzahl != rechter.SymbolAnzahl
                || linker.MittlereZuverlaessigkeitProzent
                    != rechter.MittlereZuverlaessigkeitProzent
                || linker.IstGueltig != rechter.IstGueltig
                || linker.GruppenPruefsumme != rechter.GruppenPruefsumme
                || !linker.ErwarteteBits.SequenceEqual(rechter.ErwarteteBits))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Counts every position up to the longer length where the arrays differ or one of them has
    /// ended. For example, [1, 2, 3] against [1, 9] gives 2: index 1 differs and index 2 is missing
    /// on the right.
    /// </summary>
    private static int ZaehleByteFehler(byte[] links, byte[] rechts)
    {
        var laenge = Math.Max(links.Length, rechts.Length);
        var fehler = 0;

        for (var index = 0; index < laenge; index++)
        {
            var linkerWert = index < links.Length ? links[index] : (byte)0;
            var rechterWert = index < rechts.Length ? rechts[index] : (byte)0;

            // The explicit length checks are needed because the zero padding alone would miss a
            // surplus byte that happens to be 0.
            if (index >= links.Length
                || index >= rechts.Length
                || linkerWert != rechterWert)
            {
                fehler++;
            }
        }

        return fehler;
    }

    /// <summary>
    /// Uses MSB-first order within each byte: bit index 10 goes to byte 1, position 7 - 2 = 5,
    /// which is mask 0x20. It only ORs bits in, so it relies on a zero-initialised buffer.
    /// </summary>
    private static void SchreibeBit(byte[] daten, int bitIndex)
    {
        var byteIndex = bitIndex / 8;
        var bitPosition = 7 - (bitIndex % 8);

        daten[byteIndex] |= (byte)(1 << bitPosition);
    }
    /// <summary>
    /// Serialises the group checksums, the CRC-16 values of all four byte stages, the error counts
    /// and the FEC-input flag in a fixed big-endian order, then hashes the result. Changing this
    /// order or adding a field changes every block checksum and therefore every plan checksum.
    /// </summary>
    private static ushort BerechneBlockPruefsumme(
        IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> gruppen,
        ushort interleaverPruefsumme,
        ushort codiertePruefsumme,
        byte[] systematischeBytes,
        byte[] paritaetsBytes,
        int softbitFehler,
        int interleaverByteFehler,
        int codierteByteFehler,
        int systematischeByteFehler,
        int paritaetsByteFehler,
        bool fecEingangGueltig)
    {
        var daten = new List<byte>();
        // The group count goes first, so group lists of different lengths produce different byte
        // streams even when their checksums coincide.
        SchreibeInt32(daten, gruppen.Count);

        foreach (var gruppe in gruppen)
        {
            SchreibeUInt16(daten, gruppe.GruppenPruefsumme);
        }

        SchreibeUInt16(daten, interleaverPruefsumme);
        SchreibeUInt16(daten, codiertePruefsumme);
        SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(systematischeBytes));
        SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(paritaetsBytes));
        SchreibeInt32(daten, softbitFehler);
        SchreibeInt32(daten, interleaverByteFehler);
        SchreibeInt32(daten, codierteByteFehler);
        SchreibeInt32(daten, systematischeByteFehler);
        SchreibeInt32(daten, paritaetsByteFehler);
        daten.Add((byte)(fecEingangGueltig ? 1 : 0));

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Covers the demapper plan checksum, the totals, the validity flag and the message text,
    /// followed by each block checksum in block order. Any change to the wording of a message
    /// therefore changes the plan checksum.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(
        Fb2SchmalbandAudioRxDemapperPlan demapperPlan,
        IReadOnlyList<Fb2SchmalbandAudioRxDatenBlock> bloecke,
        int softbitFehler,
        int fehlerhafteBytes,
        int gueltigeBloecke,
        bool istGueltig,
        string meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, demapperPlan.PlanPruefsumme);
        SchreibeInt32(daten, bloecke.Count);
        SchreibeInt32(daten, softbitFehler);
        SchreibeInt32(daten, fehlerhafteBytes);
        SchreibeInt32(daten, gueltigeBloecke);
        daten.Add((byte)(istGueltig ? 1 : 0));
        SchreibeText(daten, meldung);

        foreach (var block in bloecke)
        {
            SchreibeUInt16(daten, block.RuecklaufPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Writes the text as UTF-8 with a 4-byte length prefix and treats null as empty; the prefix
    /// keeps the message bytes apart from the block checksums that follow.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Big-endian: 0x1234 is written as 0x12, then 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Big-endian with the most significant byte first. A negative value such as -1 is written as
    /// FF FF FF FF because every shifted part is masked to 8 bits.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
