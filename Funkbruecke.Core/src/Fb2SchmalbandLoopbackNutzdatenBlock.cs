/*
 * Pairs each source block with the block recovered from it, together with the header, payload and
 * FEC-input validity flags, byte error counts and checksums.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// As a positional record, every value is set only through the constructor, and two instances are
/// equal when all their values are equal.
/// </summary>
public sealed record Fb2SchmalbandLoopbackNutzdatenBlock(
    Fb2SchmalbandLoopbackDatenBlock QuellBlock,
    Fb2SchmalbandBlock RueckgewonnenerBlock,
    string Fehler,
    int BlockIndex,
    int BlockAnzahl,
    int NutzdatenBytes,
    int NutzdatenByteFehler,
    bool KopfGueltig,
    bool NutzdatenGueltig,
    bool FecEingangGueltig,
    bool IstGueltig,
    ushort KopfPruefsumme,
    ushort NutzdatenPruefsumme,
    ushort RueckgewinnungPruefsumme);
