/*
 * Declares two immutable records: a per-segment one pairing expected with measured symbol and
 * phase values, and a per-block one holding a list of those segments.
 */
using System.Security.Cryptography;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandLoopbackSegment(
    Fb2SchmalbandSampleSegment QuellSegment,
    int GlobalerSymbolIndex,
    byte ErwarteterSymbolwert,
    byte ErmittelterSymbolwert,
    int ErwarteteZielphaseGrad,
    int GemesseneZielphaseGrad,
    double MittlereAmplitude,
    double PhasenFehlerGrad,
    bool IstGueltig,
    ushort LoopbackPruefsumme);

/// <summary>
/// Its counts and maximum are plain stored values, not derived from Segmente.
/// </summary>
public sealed record Fb2SchmalbandLoopbackBlock(
    Fb2SchmalbandSampleBlock QuellBlock,
    IReadOnlyList<Fb2SchmalbandLoopbackSegment> Segmente,
    int SymbolAnzahl,
    int GueltigeSymbole,
    double MaximalerPhasenFehlerGrad,
    double MittlereAmplitude,
    bool IstGueltig,
    ushort BlockPruefsumme);
