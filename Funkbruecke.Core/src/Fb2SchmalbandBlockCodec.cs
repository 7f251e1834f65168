/*
 * Splits a payload into SB-R blocks, each framed by a 16-byte header that has its own CRC-16, and
 * builds each block's FEC input from that header plus the block's payload. The reverse path parses
 * such an input, validates it and joins the blocks back into the payload. ErzeugeBloecke writes
 * headers through ErzeugeKopfOhneKopfPruefsumme, while PruefeBlock, VersucheDekodierenFecEingang
 * and FuegeBloeckeZusammen all depend on DekodiereKopf, so encoder and decoder must keep the same
 * byte layout. The block size and the size limit come from the narrowband profile named by the id
 * stored in the header.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Prüfsummengesicherter Blockcodec für SB-R, der den FEC-Eingang je Block erzeugt.
/// </summary>
public static class Fb2SchmalbandBlockCodec
{
    /// <summary>
    /// Written into byte 3 of every header; DekodiereKopf rejects any other value.
    /// </summary>
    private const byte Version = 1;
    private const int ProfilKennungBytes = 3;
    /// <summary>
    /// Number of header bytes before the payload CRC; DekodiereKopf also uses it as the offset at
    /// which it reads the payload CRC.
    /// </summary>
    private const int KopfGrundBytes = 12;
    /// <summary>
    /// Full header size: 14 bytes of fields plus the 2-byte header CRC at offset 14.
    /// </summary>
    private const int KopfMitPruefsummenBytes = 16;

    public static Fb2SchmalbandBlockCodecErgebnis ErzeugeBloecke(
        Fb2SchmalbandProfilDefinition profil,
        ushort sequenznummer,
        byte[] nutzdaten)
    {
        ArgumentNullException.ThrowIfNull(profil);
        nutzdaten ??= [];
        // The payload length is stored in a single header byte, hence the 255 limit; a profile
        // block size of zero or less is treated as 1.
        var nutzdatenBlockGroesse = Math.Max(1, profil.ArqNutzdatenBytesJeBlock);
        if (nutzdatenBlockGroesse > byte.MaxValue)
            throw new ArgumentException("Der SB-R-Blockcodec unterstützt höchstens 255 Nutzdaten-Byte je Block.", nameof(profil));

        // A null or empty payload still yields one empty block. For example, 250 bytes with a
        // block size of 96 give 3 blocks of 96, 96 and 58 bytes at offsets 0, 96 and 192. The
        // block count must fit the 16-bit header field.
        var blockAnzahl = Math.Max(1, (int)Math.Ceiling(nutzdaten.Length / (double)nutzdatenBlockGroesse));
        if (blockAnzahl > ushort.MaxValue)
            throw new ArgumentException("Die Nutzdaten erzeugen zu viele SB-R-Blöcke.", nameof(nutzdaten));

        var bloecke = new List<Fb2SchmalbandBlock>(blockAnzahl);
        for (var blockIndex = 0; blockIndex < blockAnzahl; blockIndex++)
        {
            var offset = blockIndex * nutzdatenBlockGroesse;
            // Max keeps the length at 0 for the single block of an empty payload; otherwise only
            // the last block can be shorter than the block size.
            var laenge = Math.Min(nutzdatenBlockGroesse, Math.Max(0, nutzdaten.Length - offset));
            var blockNutzdaten = new byte[laenge];
            if (laenge > 0) Array.Copy(nutzdaten, offset, blockNutzdaten, 0, laenge);
            var nutzdatenPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(blockNutzdaten);
            var kopfOhnePruefsumme = ErzeugeKopfOhneKopfPruefsumme(
                profil,
                sequenznummer,
                (ushort)blockIndex,
                (ushort)blockAnzahl,
                (ushort)laenge,
                nutzdatenPruefsumme);
            // The header CRC covers all 14 preceding header bytes, including the payload CRC, so a
            // change to any field invalidates it.
            var kopfPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(kopfOhnePruefsumme);
            var kopfBytes = new List<byte>(KopfMitPruefsummenBytes);
            kopfBytes.AddRange(kopfOhnePruefsumme);
            SchreibeUInt16(kopfBytes, kopfPruefsumme);
            var kopf = new Fb2SchmalbandBlockKopf(
                profil.Kurzname,
                sequenznummer,
                (ushort)blockIndex,
                (ushort)blockAnzahl,
                offset,
                (ushort)laenge,
                nutzdatenPruefsumme,
                kopfPruefsumme);
            // The FEC input is the finished 16-byte header followed directly by the block's
            // payload bytes.
            var fecEingang = ErzeugeFecEingang(kopfBytes.ToArray(), blockNutzdaten);
            bloecke.Add(new Fb2SchmalbandBlock(kopf, blockNutzdaten, kopfBytes.ToArray(), fecEingang));
        }

        return new Fb2SchmalbandBlockCodecErgebnis(
            profil,
            sequenznummer,
            bloecke,
            nutzdaten.Length,
            bloecke.Sum(block => block.FecEingangBits));
    }

    /// <summary>
    /// A block is valid only if its header bytes decode (length, header CRC, version, index, flags
    /// and size limit are all checked), the decoded header equals the stored one, and the payload
    /// length, payload CRC and FEC bytes all agree with that header. The decoder rebuilds the
    /// offset as index times block size, so a stored header with any other offset fails. Decoding
    /// errors of the listed kinds return false instead of propagating as exceptions.
    /// </summary>
    public static bool PruefeBlock(Fb2SchmalbandBlock block)
    {
        if (block is null || block.Nutzdaten is null || block.KopfBytes is null || block.FecEingangBytes is null)
            return false;

        try
        {
            var decodierterKopf = DekodiereKopf(block.KopfBytes);
            if (decodierterKopf != block.Kopf) return false;
            if (block.Nutzdaten.Length != block.Kopf.NutzdatenBytes) return false;
            if (FunkbrueckePaketCodec.Crc16Ccitt(block.Nutzdaten) != block.Kopf.NutzdatenPruefsumme) return false;
            var erwarteterFecEingang = ErzeugeFecEingang(block.KopfBytes, block.Nutzdaten);
            return block.FecEingangBytes.SequenceEqual(erwarteterFecEingang);
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or OverflowException or InvalidDataException)
        {
            return false;
        }
    }

    /// <summary>
    /// Reverses the FEC framing. The first 16 bytes are parsed as the header, and the total length
    /// must equal the header size plus the announced payload length. The rebuilt block must then
    /// pass PruefeBlock. On failure the out block is null and fehler holds a German reason; on
    /// success fehler stays empty.
    /// </summary>
    public static bool VersucheDekodierenFecEingang(
        byte[] fecEingangBytes,
        out Fb2SchmalbandBlock? block,
        out string fehler)
    {
        block = null;
        fehler = string.Empty;
        if (fecEingangBytes is null || fecEingangBytes.Length < KopfMitPruefsummenBytes)
        {
            fehler = "Der SB-R-FEC-Eingang ist zu kurz.";
            return false;
        }

        try
        {
            var kopfBytes = fecEingangBytes.Take(KopfMitPruefsummenBytes).ToArray();
            var kopf = DekodiereKopf(kopfBytes);
            var erwarteteLaenge = KopfMitPruefsummenBytes + kopf.NutzdatenBytes;
            if (fecEingangBytes.Length != erwarteteLaenge)
            {
                fehler = $"Der SB-R-FEC-Eingang hat {fecEingangBytes.Length} Byte, erwartet wurden {erwarteteLaenge} Byte.";
                return false;
            }

            var nutzdaten = fecEingangBytes.Skip(KopfMitPruefsummenBytes).Take(kopf.NutzdatenBytes).ToArray();
            block = new Fb2SchmalbandBlock(kopf, nutzdaten, kopfBytes, fecEingangBytes.ToArray());
            if (!PruefeBlock(block))
            {
                fehler = "Der rekonstruierte SB-R-Block ist nicht prüfbar.";
                block = null;
                return false;
            }

            return true;
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or OverflowException)
        {
            fehler = ex.Message;
            block = null;
            return false;
        }
    }

    /// <summary>
    /// Sorts the blocks by index, requires every block to pass PruefeBlock, and requires the count
    /// to match the total announced in the first block. Null or empty input throws
    /// ArgumentException, and so does any invalid or incomplete set.
    /// </summary>
    public static byte[] FuegeBloeckeZusammen(IEnumerable<Fb2SchmalbandBlock> bloecke)
    {
        var geordnet = (bloecke ?? []).OrderBy(block => block.Kopf.BlockIndex).ToArray();
        if (geordnet.Length == 0)
            throw new ArgumentException("Es wurden keine SB-R-Blöcke übergeben.", nameof(bloecke));
        if (geordnet.Any(block => !PruefeBlock(block)))
            throw new ArgumentException("Mindestens ein SB-R-Block ist ungültig.", nameof(bloecke));

        var kopf = geordnet[0].Kopf;
        if (geordnet.Length != kopf.BlockAnzahl)
            throw new ArgumentException("Die SB-R-Blockanzahl ist unvollständig.", nameof(bloecke));

        var gesamtdaten = new List<byte>(geordnet.Sum(block => block.Nutzdaten.Length));
        for (var index = 0; index < geordnet.Length; index++)
        {
            var block = geordnet[index];
            // Each block must share profile, sequence number and block count with the first block.
            // Its index must equal its position, so duplicates or gaps fail. Its offset must equal
            // the number of bytes collected so far, and since offsets are index times block size,
            // every block except the last must be full: blocks of 96, 96 and 58 bytes join, but
            // 96, 58 and 96 do not.
            if (block.Kopf.ProfilKurzname != kopf.ProfilKurzname
                || block.Kopf.Sequenznummer != kopf.Sequenznummer
                || block.Kopf.BlockAnzahl != kopf.BlockAnzahl
                || block.Kopf.BlockIndex != index
                || block.Kopf.NutzdatenOffset != gesamtdaten.Count)
            {
                throw new ArgumentException("Die SB-R-Blöcke gehören nicht zu einer vollständigen Folge.", nameof(bloecke));
            }

            gesamtdaten.AddRange(block.Nutzdaten);
        }

        return gesamtdaten.ToArray();
    }

    private static byte[] ErzeugeKopfOhneKopfPruefsumme(
        Fb2SchmalbandProfilDefinition profil,
        ushort sequenznummer,
        ushort blockIndex,
        ushort blockAnzahl,
        ushort nutzdatenBytes,
        ushort nutzdatenPruefsumme)
    {
        // Big-endian layout: bytes 0-2 hold the profile id, 3 the version, 4-5 the sequence
        // number, 6-7 the index, 8-9 the count, 10 the payload length, 11 the flags (always 0) and
        // 12-13 the payload CRC. The caller appends the header CRC.
        var daten = new List<byte>(KopfMitPruefsummenBytes);
        daten.AddRange(ErzeugeProfilKennung(profil.Kurzname));
        daten.Add(Version);
        SchreibeUInt16(daten, sequenznummer);
        SchreibeUInt16(daten, blockIndex);
        SchreibeUInt16(daten, blockAnzahl);
        // ErzeugeBloecke has already limited the block size to 255, so the length fits in one
        // byte.
        daten.Add((byte)nutzdatenBytes);
        daten.Add(0);
        SchreibeUInt16(daten, nutzdatenPruefsumme);
        return daten.ToArray();
    }

    private static Fb2SchmalbandBlockKopf DekodiereKopf(byte[] kopfBytes)
    {
        if (kopfBytes.Length != KopfMitPruefsummenBytes)
            throw new FormatException("Der SB-R-Blockkopf hat eine ungültige Länge.");

        // The header CRC is checked over the first 14 bytes before any header field is used.
        var empfangenePruefsumme = LeseUInt16(kopfBytes, 14);
        var berechnetePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(kopfBytes[..^2]);
        if (empfangenePruefsumme != berechnetePruefsumme)
            throw new FormatException("Die SB-R-Kopfprüfsumme ist ungültig.");

        var profilKurzname = DekodiereProfilKurzname(kopfBytes);
        if (kopfBytes[3] != Version)
            throw new FormatException($"Die SB-R-Blockkopfversion {kopfBytes[3]} wird nicht unterstützt.");

        var sequenznummer = LeseUInt16(kopfBytes, 4);
        var blockIndex = LeseUInt16(kopfBytes, 6);
        var blockAnzahl = LeseUInt16(kopfBytes, 8);
        // A count of zero, or an index at or beyond the count, is rejected.
        if (blockAnzahl == 0 || blockIndex >= blockAnzahl)
            throw new FormatException("Der SB-R-Blockindex ist ungültig.");

        var nutzdatenBytes = kopfBytes[10];
        if (kopfBytes[11] != 0)
            throw new FormatException("Der SB-R-Blockkopf enthält unbekannte Flags.");
        // Hole returns the first profile, SB-R, for an id it does not know; the payload limit is
        // then that profile's block size.
        var profil = Fb2SchmalbandProfilKatalog.Hole(profilKurzname);
        if (nutzdatenBytes > profil.ArqNutzdatenBytesJeBlock)
            throw new FormatException("Die SB-R-Blocknutzdaten sind größer als das Profil erlaubt.");

        // The offset is not stored in the header; it is rebuilt as index times block size, which
        // matches the offsets ErzeugeBloecke used.
        return new Fb2SchmalbandBlockKopf(
            profilKurzname,
            sequenznummer,
            blockIndex,
            blockAnzahl,
            blockIndex * Math.Max(1, profil.ArqNutzdatenBytesJeBlock),
            nutzdatenBytes,
            LeseUInt16(kopfBytes, KopfGrundBytes),
            empfangenePruefsumme);
    }

    private static byte[] ErzeugeFecEingang(byte[] kopfBytes, byte[] nutzdaten)
    {
        var daten = new byte[kopfBytes.Length + nutzdaten.Length];
        Array.Copy(kopfBytes, 0, daten, 0, kopfBytes.Length);
        Array.Copy(nutzdaten, 0, daten, kopfBytes.Length, nutzdaten.Length);
        return daten;
    }

    /// <summary>
    /// Keeps the first three letters or digits of the uppercased short name and pads the result
    /// with X to three characters; a name with no letters or digits becomes SBR. For example, SB-R
    /// gives SBR.
    /// </summary>
    private static byte[] ErzeugeProfilKennung(string kurzname)
    {
        var text = new string((kurzname ?? string.Empty).ToUpperInvariant().Where(char.IsLetterOrDigit).Take(ProfilKennungBytes).ToArray());
        text = string.IsNullOrWhiteSpace(text) ? "SBR" : text.PadRight(ProfilKennungBytes, 'X');
        return System.Text.Encoding.ASCII.GetBytes(text);
    }

    private static string DekodiereProfilKurzname(byte[] kopfBytes)
    {
        // Undoes the padding by trimming trailing X, and maps SBR back to SB-R so the SB-R profile
        // name round-trips.
        var text = System.Text.Encoding.ASCII.GetString(kopfBytes, 0, ProfilKennungBytes).TrimEnd('X');
        return text.Equals("SBR", StringComparison.OrdinalIgnoreCase) ? "SB-R" : text;
    }

    /// <summary>
    /// Big-endian: 0x1234 is written as 0x12 and then 0x34, the same order LeseUInt16 reads.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    private static ushort LeseUInt16(byte[] daten, int position)
    {
        return (ushort)((daten[position] << 8) | daten[position + 1]);
    }
}
