/*
 * Two immutable records hold loopback test results: one summarizes a plan with its blocks, symbol
 * counts, phase error, amplitude and checksum, and one holds each block's byte stages with error
 * counts, validity flags and checksums.
 */
using System.IO.Compression;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandLoopbackPlan(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandLoopbackBlock> Bloecke,
    int SymbolAnzahl,
    int GueltigeSymbole,
    double MaximalerPhasenFehlerGrad,
    double MittlereAmplitude,
    bool IstGueltig,
    ushort PlanPruefsumme);

/// <summary>
/// Record equality compares these byte arrays by reference, so two blocks with equal array contents
/// but separate arrays are unequal.
/// </summary>
public sealed record Fb2SchmalbandLoopbackDatenBlock(
    Fb2SchmalbandLoopbackBlock QuellBlock,
    byte[] InterleaverBytes,
    byte[] CodierteBytes,
    byte[] SystematischeBytes,
    byte[] ParitaetsBytes,
    int InterleaverBits,
    int InterleaverByteFehler,
    int CodierteByteFehler,
    int SystematischeByteFehler,
    int ParitaetsByteFehler,
    bool InterleaverGueltig,
    bool CodierungGueltig,
    bool FecEingangGueltig,
    bool IstGueltig,
    ushort InterleaverPruefsumme,
    ushort CodiertePruefsumme,
    ushort RueckabbildungPruefsumme);
