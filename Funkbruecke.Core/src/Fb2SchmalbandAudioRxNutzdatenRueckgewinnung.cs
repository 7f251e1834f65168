/*
 * Turns an audio RX data return plan into a payload plan by decoding each block's systematic bytes
 * with the block codec and comparing the result to the source block three QuellBlock levels down.
 * The per-block results decide whether the blocks are joined into one payload, which must then
 * equal the join of the source blocks. Blocks and the plan each get a CRC-16-CCITT over a
 * big-endian serialization of their fields and message text. The two check methods rebuild from
 * the stored source and compare field by field, so creation has to stay deterministic for them to
 * succeed.
 */
namespace Funkbruecke.Core.Kern;
/// <summary>
/// Stellt die Nutzdaten aus einem gültigen Audio-RX-Datenrücklauf als eigene, unveränderte Bytefolge bereit.
/// </summary>
/// <remarks>
/// Diese Stufe wertet ausschließlich intern rückgewonnene SB-R-Kodierblöcke aus.
/// </remarks>
public static class Fb2SchmalbandAudioRxNutzdatenRueckgewinnung
{
    /// <summary>
    /// Erzeugt einen Nutzdatenplan aus einem Audio-RX-Datenrücklauf.
    /// </summary>
    /// <param name="datenPlan">Audio-RX-Datenrücklauf als einzige Quelle der Nutzdatenplanung.</param>
    /// <returns>Planung der ursprünglichen Nutzdatenfolge.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="datenPlan"/> ist nicht vorhanden.</exception>
    /// <exception cref="ArgumentException">Der Datenrücklauf enthält keine Blöcke.</exception>
    public static Fb2SchmalbandAudioRxNutzdatenPlan ErzeugePlan(Fb2SchmalbandAudioRxDatenPlan datenPlan)
    {
        ArgumentNullException.ThrowIfNull(datenPlan);
        // An empty block list is rejected up front, so everything below works on at least one
        // block.
        if (datenPlan.Bloecke.Count == 0) throw new ArgumentException("Die SB-R-Audio-RX-Nutzdatenrückgewinnung benötigt mindestens einen Datenblock.", nameof(datenPlan));
        // Blocks are decoded independently and their byte errors are summed, e.g. three blocks
        // with 0, 2 and 5 mismatched bytes give fehlerhafteBytes 7.
        var bloecke = datenPlan.Bloecke.Select(ErzeugeNutzdatenblock).ToArray();
        var gueltigeBloecke = bloecke.Count(block => block.IstGueltig);
        var fehlerhafteBytes = bloecke.Sum(block => block.NutzdatenByteFehler);
        var nutzdaten = Array.Empty<byte>();
        var nutzdatenfolgeGueltig = false;
        // Joining is attempted only when every block passed; otherwise the payload stays empty and
        // the sequence flag stays false, which in turn keeps the plan invalid.
        if (gueltigeBloecke == bloecke.Length)
        {
            // OfType drops null entries, and the blocks keep the order of datenPlan.Bloecke
            // because nothing reorders them here.
            var sortierteBloecke = bloecke.Select(block => block.RueckgewonnenerBlock).OfType<Fb2SchmalbandBlock>().ToArray();
            // The reference payload is joined from the original source blocks in the same order,
            // so the comparison below checks the whole recovered sequence, not just single blocks.
            var quellbloecke = datenPlan.Bloecke.Select(HoleQuellBlock).ToArray();
            try
            {
                nutzdaten = Fb2SchmalbandBlockCodec.FuegeBloeckeZusammen(sortierteBloecke);
                var erwarteteDaten = Fb2SchmalbandBlockCodec.FuegeBloeckeZusammen(quellbloecke);
                nutzdatenfolgeGueltig = nutzdaten.SequenceEqual(erwarteteDaten);
            }
            catch (ArgumentException)
            {
                nutzdaten = Array.Empty<byte>();
                nutzdatenfolgeGueltig = false;
            }
        }

        // The plan is valid only if the incoming data return was valid, the joined payload matched
        // the reference and no block reported a byte error.
        var istGueltig = datenPlan.IstGueltig && nutzdatenfolgeGueltig && fehlerhafteBytes == 0;
        // The message text is serialized into the plan checksum, so any wording change also
        // changes PlanPruefsumme.
        var meldung = istGueltig
            ? $"Audio-RX-Nutzdatenrückgewinnung vorbereitet: {nutzdaten.Length:N0} Nutzdatenbyte(s), {gueltigeBloecke:N0}/{bloecke.Length:N0} Block(e)."
            : ErzeugeSperrMeldung(datenPlan, bloecke.Length, gueltigeBloecke, fehlerhafteBytes);
        var pruefsumme = BerechnePlanPruefsumme(datenPlan, bloecke, nutzdaten, fehlerhafteBytes, nutzdatenfolgeGueltig, istGueltig, meldung);
        return new Fb2SchmalbandAudioRxNutzdatenPlan(datenPlan, bloecke, nutzdaten, nutzdaten.Length, gueltigeBloecke, fehlerhafteBytes, nutzdatenfolgeGueltig, istGueltig, meldung, pruefsumme);
    }

    /// <summary>
    /// Prüft, ob ein Nutzdatenplan aus dem dokumentierten Audio-RX-Datenrücklauf nachvollziehbar entsteht.
    /// </summary>
    /// <param name="plan">Zu prüfender Nutzdatenplan.</param>
    /// <returns><see langword="true"/>, wenn der Plan reproduziert werden kann.</returns>
    public static bool PruefePlan(Fb2SchmalbandAudioRxNutzdatenPlan plan)
    {
        // Incomplete plans are reported as not reproducible instead of throwing.
        if (plan is null || plan.QuellPlan is null || plan.Bloecke is null || plan.Nutzdaten is null) return false;
        try
        {
            // The plan is rebuilt from its own source and every field, the payload bytes and each
            // block are compared; only ArgumentException, FormatException and OverflowException
            // turn into false, other exceptions propagate.
            var erwartet = ErzeugePlan(plan.QuellPlan);
            return plan.NutzdatenBytes == erwartet.NutzdatenBytes && plan.GueltigeBloecke == erwartet.GueltigeBloecke && plan.FehlerhafteBytes == erwartet.FehlerhafteBytes && plan.NutzdatenfolgeGueltig == erwartet.NutzdatenfolgeGueltig && plan.IstGueltig == erwartet.IstGueltig && plan.Meldung == erwartet.Meldung && plan.PlanPruefsumme == erwartet.PlanPruefsumme && plan.Nutzdaten.SequenceEqual(erwartet.Nutzdaten) && BloeckeSindGleich(plan.Bloecke, erwartet.Bloecke);
        }
        catch (Exception ausnahme) when (ausnahme is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Prüft, ob ein Nutzdatenblock aus dem dokumentierten Datenblock nachvollziehbar entsteht.
    /// </summary>
    /// <param name="block">Zu prüfender Nutzdatenblock.</param>
    /// <returns><see langword="true"/>, wenn der Block reproduziert werden kann.</returns>
    public static bool PruefeNutzdatenblock(Fb2SchmalbandAudioRxNutzdatenBlock block)
    {
        if (block is null || block.Fehler is null) return false;
        try
        {
            // The block is recreated from its stored data block and must match in every field,
            // including the checksum and error text.
            var erwartet = ErzeugeNutzdatenblock(block.QuellBlock);
            return BlockIstGleich(block, erwartet);
        }
        catch (Exception ausnahme) when (ausnahme is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Decodes one data block and grades it on four checks: the codec succeeded, header and header
    /// bytes equal the source, payload equals the source, and the FEC input bytes equal the source
    /// with the incoming block's FEC flag set.
    /// </summary>
    private static Fb2SchmalbandAudioRxNutzdatenBlock ErzeugeNutzdatenblock(Fb2SchmalbandAudioRxDatenBlock datenBlock)
    {
        var quellBlock = HoleQuellBlock(datenBlock);
        // On failure the codec's out text is kept as the block error; on success it is replaced by
        // "OK" below.
        var dekodiert = Fb2SchmalbandBlockCodec.VersucheDekodierenFecEingang(datenBlock.SystematischeBytes, out var dekodierterBlock, out var fehler);
        var kopfIstGleich = dekodiert && dekodierterBlock is not null && dekodierterBlock.Kopf == quellBlock.Kopf && dekodierterBlock.KopfBytes.SequenceEqual(quellBlock.KopfBytes);
        // Without a decoded block every source payload byte counts as an error, e.g. a 12-byte
        // source payload gives 12.
        var nutzdatenBytes = dekodierterBlock is null ? ZaehleByteFehler(Array.Empty<byte>(), quellBlock.Nutzdaten) : ZaehleByteFehler(dekodierterBlock.Nutzdaten, quellBlock.Nutzdaten);
        var nutzdatenGueltig = dekodierterBlock is not null && nutzdatenBytes == 0 && dekodierterBlock.Nutzdaten.SequenceEqual(quellBlock.Nutzdaten);
        var fecEingangGueltig = dekodierterBlock is not null && datenBlock.FecEingangGueltig && dekodierterBlock.FecEingangBytes.SequenceEqual(quellBlock.FecEingangBytes);
        var istGueltig = datenBlock.IstGueltig && dekodiert && kopfIstGleich && nutzdatenGueltig && fecEingangGueltig;
        // Index and count come from the decoded header when present and otherwise from the source
        // header, so a failed decode still reports the expected position.
        var blockIndex = dekodierterBlock?.Kopf.BlockIndex ?? quellBlock.Kopf.BlockIndex;
        var blockAnzahl = dekodierterBlock?.Kopf.BlockAnzahl ?? quellBlock.Kopf.BlockAnzahl;
        // Length and both header checksums fall back to 0 when nothing was decoded.
        var nutzlastBytes = dekodierterBlock?.Nutzdaten.Length ?? 0;
        var kopfPruefsumme = dekodierterBlock?.Kopf.KopfPruefsumme ?? (ushort)0;
        var nutzdatenPruefsumme = dekodierterBlock?.Kopf.NutzdatenPruefsumme ?? (ushort)0;
        var gemeldeterFehler = dekodiert ? "OK" : fehler;
        var pruefsumme = BerechneBlockPruefsumme(datenBlock, blockIndex, blockAnzahl, nutzlastBytes, nutzdatenBytes, kopfIstGleich, nutzdatenGueltig, fecEingangGueltig, gemeldeterFehler, dekodierterBlock);
        return new Fb2SchmalbandAudioRxNutzdatenBlock(datenBlock, dekodierterBlock, gemeldeterFehler, blockIndex, blockAnzahl, nutzlastBytes, nutzdatenBytes, kopfIstGleich, nutzdatenGueltig, fecEingangGueltig, istGueltig, kopfPruefsumme, nutzdatenPruefsumme, pruefsumme);
    }

    /// <summary>
    /// Reasons are checked in a fixed priority: invalid data return, no blocks, invalid blocks,
    /// then byte deviations; e.g. 5 blocks with 3 valid report 2 invalid blocks.
    /// </summary>
    private static string ErzeugeSperrMeldung(Fb2SchmalbandAudioRxDatenPlan datenPlan, int blockAnzahl, int gueltigeBloecke, int fehlerhafteBytes)
    {
        if (!datenPlan.IstGueltig) return "Audio-RX-Nutzdatenrückgewinnung gesperrt: Audio-RX-Datenrücklauf ist nicht gültig.";
        if (blockAnzahl == 0) return "Audio-RX-Nutzdatenrückgewinnung gesperrt: keine Datenblöcke verfügbar.";
        if (gueltigeBloecke != blockAnzahl) return $"Audio-RX-Nutzdatenrückgewinnung gesperrt: {blockAnzahl - gueltigeBloecke:N0} Block(e) sind nicht gültig.";
        return $"Audio-RX-Nutzdatenrückgewinnung gesperrt: {fehlerhafteBytes:N0} Nutzdatenbyte(s) weichen vom internen Referenzpfad ab.";
    }

    /// <summary>
    /// The source block sits three QuellBlock levels below the data block.
    /// </summary>
    private static Fb2SchmalbandBlock HoleQuellBlock(Fb2SchmalbandAudioRxDatenBlock datenBlock) =>
        datenBlock.QuellBlock.QuellBlock.QuellBlock;

    /// <summary>
    /// Comparison is positional, so the same blocks in a different order count as unequal.
    /// </summary>
    private static bool BloeckeSindGleich(IReadOnlyList<Fb2SchmalbandAudioRxNutzdatenBlock> links, IReadOnlyList<Fb2SchmalbandAudioRxNutzdatenBlock> rechts)
    {
        if (links.Count != rechts.Count) return false;
        for (var index = 0; index < links.Count; index++) if (!BlockIstGleich(links[index], rechts[index])) return false;
        return true;
    }

    /// <summary>
    /// Two absent recovered blocks count as equal; present ones must share the header value and
    /// have identical payload and FEC input bytes, and error texts compare ordinally.
    /// </summary>
    private static bool BlockIstGleich(Fb2SchmalbandAudioRxNutzdatenBlock links, Fb2SchmalbandAudioRxNutzdatenBlock rechts) =>
        links.QuellBlock == rechts.QuellBlock && links.BlockIndex == rechts.BlockIndex && links.BlockAnzahl == rechts.BlockAnzahl && links.NutzdatenBytes == rechts.NutzdatenBytes && links.NutzdatenByteFehler == rechts.NutzdatenByteFehler && links.KopfGueltig == rechts.KopfGueltig && links.NutzdatenGueltig == rechts.NutzdatenGueltig && links.FecEingangGueltig == rechts.FecEingangGueltig && links.IstGueltig == rechts.IstGueltig && links.KopfPruefsumme == rechts.KopfPruefsumme && links.NutzdatenPruefsumme == rechts.NutzdatenPruefsumme && links.RueckgewinnungPruefsumme == rechts.RueckgewinnungPruefsumme && string.Equals(links.Fehler, rechts.Fehler, StringComparison.Ordinal) &&
        ((links.RueckgewonnenerBlock is null && rechts.RueckgewonnenerBlock is null) || (links.RueckgewonnenerBlock is not null && rechts.RueckgewonnenerBlock is not null && links.RueckgewonnenerBlock.Kopf == rechts.RueckgewonnenerBlock.Kopf && links.RueckgewonnenerBlock.Nutzdaten.SequenceEqual(rechts.RueckgewonnenerBlock.Nutzdaten) && links.RueckgewonnenerBlock.FecEingangBytes.SequenceEqual(rechts.RueckgewonnenerBlock.FecEingangBytes)));

    /// <summary>
    /// Positions past the end of the shorter array always count as errors, even where the longer
    /// array holds 0, e.g. [1,2,3] against [1,9] gives 2 (index 1 differs, index 2 is missing).
    /// </summary>
    private static int ZaehleByteFehler(byte[] links, byte[] rechts)
    {
        var anzahl = Math.Max(links.Length, rechts.Length);
        var fehler = 0;
        for (var index = 0; index < anzahl; index++)
        {
            var linksByte = index < links.Length ? links[index] : (byte)0;
            var rechtsByte = index < rechts.Length ? rechts[index] : (byte)0;
            if (index >= links.Length || index >= rechts.Length || linksByte != rechtsByte) fehler++;
        }
        return fehler;
    }

    /// <summary>
    /// Serializes the block's results in a fixed order; the decoded block's header checksums and
    /// the CRCs of its payload and FEC input are appended only when it exists, so their absence
    /// also changes the result.
    /// </summary>
    private static ushort BerechneBlockPruefsumme(Fb2SchmalbandAudioRxDatenBlock datenBlock, int blockIndex, int blockAnzahl, int nutzdatenBytes, int nutzdatenByteFehler, bool kopfGueltig, bool nutzdatenGueltig, bool fecEingangGueltig, string fehler, Fb2SchmalbandBlock? block)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, datenBlock.RuecklaufPruefsumme);
        SchreibeInt32(daten, blockIndex);
        SchreibeInt32(daten, blockAnzahl);
        SchreibeInt32(daten, nutzdatenBytes);
        SchreibeInt32(daten, nutzdatenByteFehler);
        daten.Add(kopfGueltig ? (byte)1 : (byte)0);
        daten.Add(nutzdatenGueltig ? (byte)1 : (byte)0);
        daten.Add(fecEingangGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, fehler);
        if (block is not null)
        {
            SchreibeUInt16(daten, block.Kopf.KopfPruefsumme);
            SchreibeUInt16(daten, block.Kopf.NutzdatenPruefsumme);
            SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(block.Nutzdaten));
            SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(block.FecEingangBytes));
        }
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Each block's checksum is folded in list order after the plan fields, so any change to a
    /// block or to block order changes the plan checksum.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(Fb2SchmalbandAudioRxDatenPlan datenPlan, IReadOnlyList<Fb2SchmalbandAudioRxNutzdatenBlock> bloecke, byte[] nutzdaten, int fehlerhafteBytes, bool nutzdatenfolgeGueltig, bool istGueltig, string meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, datenPlan.PlanPruefsumme);
        SchreibeInt32(daten, bloecke.Count);
        SchreibeInt32(daten, nutzdaten.Length);
        SchreibeInt32(daten, fehlerhafteBytes);
        daten.Add(nutzdatenfolgeGueltig ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, meldung);
        SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten));
        foreach (var block in bloecke) SchreibeUInt16(daten, block.RueckgewinnungPruefsumme);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// A length prefix keeps neighbouring fields from running together, and a null text is written
    /// like an empty one, as length 0 with no bytes.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// High byte first, e.g. 0x1234 is written as 0x12 then 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Four bytes, most significant first; negative values appear in two's complement, e.g. -1
    /// becomes FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
