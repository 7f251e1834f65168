/*
 * Records that nest phase data for a narrowband transmission: per-symbol points sit in groups,
 * groups in blocks, and blocks in a plan, with each level keeping a link to its source symbol
 * group, block or profile.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandPhasenpunkt(
    Fb2SchmalbandSymbolModulation Modulation,
    int SymbolIndex,
    byte Symbolwert,
    int StartphaseGrad,
    int PhasenwechselGrad,
    int ZielphaseGrad,
    double I,
    double Q);

public sealed record Fb2SchmalbandPhasengruppe(
    Fb2SchmalbandSymbolgruppe QuellGruppe,
    IReadOnlyList<Fb2SchmalbandPhasenpunkt> Punkte,
    int StartphaseGrad,
    int EndphaseGrad,
    ushort PhasenPruefsumme);

/// <summary>
/// SymbolAnzahl, the phases and SendezeitSekunden are stored as given, not derived from Gruppen
/// here.
/// </summary>
public sealed record Fb2SchmalbandPhasenBlock(
    Fb2SchmalbandSymbolBlock QuellBlock,
    IReadOnlyList<Fb2SchmalbandPhasengruppe> Gruppen,
    int SymbolAnzahl,
    int StartphaseGrad,
    int EndphaseGrad,
    double SendezeitSekunden);

/// <summary>
/// Totals and phases are stored as given rather than computed from Bloecke.
/// </summary>
public sealed record Fb2SchmalbandPhasenPlan(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandPhasenBlock> Bloecke,
    int SymbolAnzahl,
    int SymbolrateBaud,
    int StartphaseGrad,
    int EndphaseGrad,
    double SendezeitSekunden);
