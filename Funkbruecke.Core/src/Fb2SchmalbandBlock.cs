/*
 * Immutable records carry a narrowband block through its stages: a header with sequence, index,
 * count, offset and checksums; the block with its payload and FEC input; a codec result grouping
 * blocks under one profile; and an FEC block adding parity, coded and interleaved bytes.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandBlockKopf(
    string ProfilKurzname,
    ushort Sequenznummer,
    ushort BlockIndex,
    ushort BlockAnzahl,
    int NutzdatenOffset,
    ushort NutzdatenBytes,
    ushort NutzdatenPruefsumme,
    ushort KopfPruefsumme);

public sealed record Fb2SchmalbandBlock(
    Fb2SchmalbandBlockKopf Kopf,
    byte[] Nutzdaten,
    byte[] KopfBytes,
    byte[] FecEingangBytes)
{
    /// <summary>
    /// Bit count is the byte length times eight, so 12 FEC input bytes give 96 bits.
    /// </summary>
    public int FecEingangBits => FecEingangBytes.Length * 8;
}

public sealed record Fb2SchmalbandBlockCodecErgebnis(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandBlock> Bloecke,
    int NutzdatenBytes,
    int FecEingangBits);

public sealed record Fb2SchmalbandFecBlock(
    Fb2SchmalbandBlock QuellBlock,
    byte[] SystematischeBytes,
    byte[] ParitaetsBytes,
    byte[] CodierteBytes,
    byte[] InterleaverBytes,
    int InterleaverSpalten,
    ushort CodiertePruefsumme,
    ushort InterleaverPruefsumme)
{
    /// <summary>
    /// Taken from the source block, so it always equals QuellBlock.FecEingangBits.
    /// </summary>
    public int EingangBits => QuellBlock.FecEingangBits;
    public int CodierteBits => CodierteBytes.Length * 8;
    public int InterleaverBits => InterleaverBytes.Length * 8;
}
