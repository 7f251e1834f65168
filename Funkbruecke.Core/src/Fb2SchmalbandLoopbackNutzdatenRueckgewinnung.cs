/*
 * Decodes each loopback data block's systematic bytes as an FEC input and compares the recovered
 * header, payload and FEC input with the source block found through the QuellBlock chain, counting
 * differing payload bytes. ErzeugeNutzdatenplan does this for every block, joins the recovered
 * payloads only when all blocks pass, and checks the result against the payload joined from the
 * source blocks. Each block result and the whole plan get a Crc16Ccitt checksum over a big-endian
 * serialization of their fields. PruefeNutzdatenblock recomputes a block from its stored data
 * block and compares every field, so stored results can be checked later.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Gewinnt aus abgegriffenen SB-R-Pulsen zulässige FEC-Eingänge zurück und prüft ihre verpackten Nutzdaten.
/// </summary>
public static class Fb2SchmalbandLoopbackNutzdatenRueckgewinnung
{
    /// <summary>
    /// Plant die Nutzdatenrückgewinnung aus bereits abgeprüften SB-R-Blöcken.
    /// </summary>
    public static Fb2SchmalbandLoopbackNutzdatenPlan ErzeugeNutzdatenplan(Fb2SchmalbandLoopbackDatenPlan datenPlan)
    {
        ArgumentNullException.ThrowIfNull(datenPlan);
        // An empty plan is rejected here; otherwise the all-blocks-valid test further down would
        // pass as 0 == 0.
        if (datenPlan.Bloecke.Count == 0)
        {
            throw new ArgumentException("Die SB-R-Nutzdatenrückgewinnung benötigt mindestens einen Datenblock.", nameof(datenPlan));
        }

        var bloecke = datenPlan.Bloecke.Select(ErzeugeNutzdatenblock).ToArray();
        var gueltigeBloecke = bloecke.Count(block => block.IstGueltig);
        // Total of the per-block payload byte differences; any value above zero makes the plan
        // invalid.
        var fehlerhafteBytes = bloecke.Sum(block => block.NutzdatenByteFehler);
        var nutzdaten = Array.Empty<byte>();
        var nutzdatenfolgeGueltig = false;
        // Reassembly is attempted only when every block passed; otherwise the payload stays empty
        // and the sequence flag stays false.
        if (gueltigeBloecke == bloecke.Length)
        {
            // A valid block always has a recovered block because its validity requires one, so
            // OfType removes nothing here and the count matches the source blocks.
            var rueckgewonneneBloecke = bloecke.Select(block => block.RueckgewonnenerBlock).OfType<Fb2SchmalbandBlock>().ToArray();
            // The source blocks are joined with the same codec call, so the comparison covers
            // ordering and joining, not only the single blocks.
            var quellBloecke = datenPlan.Bloecke.Select(HoleQuellBlock).ToArray();
            try
            {
                nutzdaten = Fb2SchmalbandBlockCodec.FuegeBloeckeZusammen(rueckgewonneneBloecke);
                var quellNutzdaten = Fb2SchmalbandBlockCodec.FuegeBloeckeZusammen(quellBloecke);
                nutzdatenfolgeGueltig = nutzdaten.SequenceEqual(quellNutzdaten);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from either join yields an empty, invalid result instead of
                // propagating to the caller.
                nutzdaten = Array.Empty<byte>();
                nutzdatenfolgeGueltig = false;
            }
        }

        var istGueltig = datenPlan.IstGueltig && nutzdatenfolgeGueltig && fehlerhafteBytes == 0;
        // The plan checksum includes each block's own checksum, so a change in any block result
        // changes it.
        var pruefsumme = BerechnePlanPruefsumme(bloecke, nutzdaten, fehlerhafteBytes, nutzdatenfolgeGueltig);
        return new Fb2SchmalbandLoopbackNutzdatenPlan(
            datenPlan.Profil,
            datenPlan.Sequenznummer,
            bloecke,
            nutzdaten,
            nutzdaten.Length,
            gueltigeBloecke,
            fehlerhafteBytes,
            nutzdatenfolgeGueltig,
            istGueltig,
            pruefsumme);
    }

    /// <summary>
    /// Prüft einen SB-R-Nutzdatenblock inklusive Rückgewinnungsprüfsumme.
    /// </summary>
    public static bool PruefeNutzdatenblock(Fb2SchmalbandLoopbackNutzdatenBlock block)
    {
        // A missing block or a block without an error text counts as failed without recomputation.
        if (block is null || block.Fehler is null)
        {
            return false;
        }

        try
        {
            // Recomputing from the stored data block is deterministic, so any stored field that
            // differs from the fresh result fails the check.
            var erwartet = ErzeugeNutzdatenblock(block.QuellBlock);
            // Recovered blocks match only when both are null, or when their headers are equal and
            // their payload and FEC input bytes are equal.
            return block.BlockIndex == erwartet.BlockIndex
                && block.BlockAnzahl == erwartet.BlockAnzahl
                && block.NutzdatenBytes == erwartet.NutzdatenBytes
                && block.NutzdatenByteFehler == erwartet.NutzdatenByteFehler
                && block.KopfGueltig == erwartet.KopfGueltig
                && block.NutzdatenGueltig == erwartet.NutzdatenGueltig
                && block.FecEingangGueltig == erwartet.FecEingangGueltig
                && block.IstGueltig == erwartet.IstGueltig
                && block.KopfPruefsumme == erwartet.KopfPruefsumme
                && block.NutzdatenPruefsumme == erwartet.NutzdatenPruefsumme
                && block.RueckgewinnungPruefsumme == erwartet.RueckgewinnungPruefsumme
                && string.Equals(block.Fehler, erwartet.Fehler, StringComparison.Ordinal)
                && ((block.RueckgewonnenerBlock is null && erwartet.RueckgewonnenerBlock is null)
                    || (block.RueckgewonnenerBlock is not null
                        && erwartet.RueckgewonnenerBlock is not null
                        && block.RueckgewonnenerBlock.Kopf == erwartet.RueckgewonnenerBlock.Kopf
                        && block.RueckgewonnenerBlock.Nutzdaten.SequenceEqual(erwartet.RueckgewonnenerBlock.Nutzdaten)
                        && block.RueckgewonnenerBlock.FecEingangBytes.SequenceEqual(erwartet.RueckgewonnenerBlock.FecEingangBytes)));
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            // These exception types from recomputation mean the block cannot be reproduced, so the
            // check reports false.
            return false;
        }
    }

    private static Fb2SchmalbandLoopbackNutzdatenBlock ErzeugeNutzdatenblock(Fb2SchmalbandLoopbackDatenBlock datenBlock)
    {
        var quellBlock = HoleQuellBlock(datenBlock);
        // On failure the codec supplies an error text, and rueckgewonnen may be null.
        var fecGueltig = Fb2SchmalbandBlockCodec.VersucheDekodierenFecEingang(datenBlock.SystematischeBytes, out var rueckgewonnen, out var fehler);
        // The header must match both as a value and byte for byte.
        var kopfGueltig = fecGueltig && rueckgewonnen is not null && rueckgewonnen.Kopf == quellBlock.Kopf && rueckgewonnen.KopfBytes.SequenceEqual(quellBlock.KopfBytes);
        // With nothing recovered, the comparison runs against an empty array, so every source
        // payload byte counts: a 12-byte payload gives 12 errors.
        var nutzdatenByteFehler = rueckgewonnen is null
            ? ZaehleByteFehler(Array.Empty<byte>(), quellBlock.Nutzdaten)
            : ZaehleByteFehler(rueckgewonnen.Nutzdaten, quellBlock.Nutzdaten);
        var nutzdatenGueltig = rueckgewonnen is not null
            && nutzdatenByteFehler == 0
            && rueckgewonnen.Nutzdaten.SequenceEqual(quellBlock.Nutzdaten);
        // Also requires the data block's own FEC input flag, not only equal bytes.
        var fecEingangGueltig = rueckgewonnen is not null
            && datenBlock.FecEingangGueltig
            && rueckgewonnen.FecEingangBytes.SequenceEqual(quellBlock.FecEingangBytes);
        var istGueltig = datenBlock.IstGueltig && fecGueltig && kopfGueltig && nutzdatenGueltig && fecEingangGueltig;
        // The cast to int? lets ?? fall back to the source header's index and count when decoding
        // produced no block.
        var blockIndex = (int?)rueckgewonnen?.Kopf.BlockIndex ?? quellBlock.Kopf.BlockIndex;
        var blockAnzahl = (int?)rueckgewonnen?.Kopf.BlockAnzahl ?? quellBlock.Kopf.BlockAnzahl;
        var nutzdatenBytes = rueckgewonnen?.Nutzdaten.Length ?? 0;
        var kopfPruefsumme = rueckgewonnen?.Kopf.KopfPruefsumme ?? 0;
        var nutzdatenPruefsumme = rueckgewonnen?.Kopf.NutzdatenPruefsumme ?? 0;
        // "OK" on success, otherwise the codec's text; either way it enters the block checksum.
        var fehlerText = fecGueltig ? "OK" : fehler;
        var pruefsumme = BerechneBlockPruefsumme(
            blockIndex,
            blockAnzahl,
            nutzdatenBytes,
            nutzdatenByteFehler,
            kopfGueltig,
            nutzdatenGueltig,
            fecEingangGueltig,
            fehlerText,
            rueckgewonnen);
        return new Fb2SchmalbandLoopbackNutzdatenBlock(
            datenBlock,
            rueckgewonnen,
            fehlerText,
            blockIndex,
            blockAnzahl,
            nutzdatenBytes,
            nutzdatenByteFehler,
            kopfGueltig,
            nutzdatenGueltig,
            fecEingangGueltig,
            istGueltig,
            kopfPruefsumme,
            nutzdatenPruefsumme,
            pruefsumme);
    }

    /// <summary>
    /// Follows the QuellBlock chain seven levels down to the block treated as the sent original in
    /// every comparison.
    /// </summary>
    private static Fb2SchmalbandBlock HoleQuellBlock(Fb2SchmalbandLoopbackDatenBlock datenBlock) =>
        datenBlock.QuellBlock.QuellBlock.QuellBlock.QuellBlock.QuellBlock.QuellBlock.QuellBlock;

    /// <summary>
    /// Compares position by position up to the longer length. Example: {1,2} against {1,3,0} gives
    /// 2, one for the differing byte at index 1 and one for the missing byte at index 2.
    /// </summary>
    private static int ZaehleByteFehler(byte[] links, byte[] rechts)
    {
        var laenge = Math.Max(links.Length, rechts.Length);
        var fehler = 0;
        for (var i = 0; i < laenge; i++)
        {
            var linksByte = i < links.Length ? links[i] : (byte)0;
            var rechtsByte = i < rechts.Length ? rechts[i] : (byte)0;
            // The length checks are needed because the padding value 0 would otherwise match a
            // real zero byte.
            if (i >= links.Length || i >= rechts.Length || linksByte != rechtsByte)
            {
                fehler++;
            }
        }

        return fehler;
    }

    private static ushort BerechneBlockPruefsumme(
        int blockIndex,
        int blockAnzahl,
        int nutzdatenBytes,
        int nutzdatenByteFehler,
        bool kopfGueltig,
        bool nutzdatenGueltig,
        bool fecEingangGueltig,
        string fehler,
        Fb2SchmalbandBlock? block)
    {
        // The layout is four big-endian Int32 values, three flag bytes, length-prefixed UTF-8
        // error text, then four 16-bit values only when a block was recovered.
        var daten = new List<byte>();
        SchreibeInt32(daten, blockIndex);
        SchreibeInt32(daten, blockAnzahl);
        SchreibeInt32(daten, nutzdatenBytes);
        SchreibeInt32(daten, nutzdatenByteFehler);
        daten.Add((byte)(kopfGueltig ? 1 : 0));
        daten.Add((byte)(nutzdatenGueltig ? 1 : 0));
        daten.Add((byte)(fecEingangGueltig ? 1 : 0));
        SchreibeText(daten, fehler);
        // Without a recovered block these eight bytes are left out, so the CRC also differs from a
        // block with zeroed header fields.
        if (block is not null)
        {
            SchreibeUInt16(daten, block.Kopf.KopfPruefsumme);
            SchreibeUInt16(daten, block.Kopf.NutzdatenPruefsumme);
            SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(block.Nutzdaten));
            SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(block.FecEingangBytes));
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static ushort BerechnePlanPruefsumme(
        IReadOnlyList<Fb2SchmalbandLoopbackNutzdatenBlock> bloecke,
        byte[] nutzdaten,
        int fehlerhafteBytes,
        bool nutzdatenfolgeGueltig)
    {
        // The layout is block count, payload length, error count, flag, payload CRC, then the
        // block checksums in order, so reordering blocks changes the result.
        var daten = new List<byte>();
        SchreibeInt32(daten, bloecke.Count);
        SchreibeInt32(daten, nutzdaten.Length);
        SchreibeInt32(daten, fehlerhafteBytes);
        daten.Add((byte)(nutzdatenfolgeGueltig ? 1 : 0));
        SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten));
        foreach (var block in bloecke)
        {
            SchreibeUInt16(daten, block.RueckgewinnungPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static void SchreibeText(List<byte> daten, string wert)
    {
        // A null text is written like an empty one, as a zero length prefix with no bytes.
        var textBytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, textBytes.Length);
        daten.AddRange(textBytes);
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        // The high byte comes first: 0x1234 is written as 0x12, 0x34.
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        // Big-endian with masking, so negative values keep their two's-complement bytes: -1 is
        // written as FF FF FF FF.
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
