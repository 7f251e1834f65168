namespace Funkbruecke.Core.Kern;

/// <summary>
/// Symbolblock aus genau einem FEC-Block: DBPSK-Kopfgruppe und, falls Bits übrig sind, QPSK-Nutzgruppe.
/// </summary>
public sealed record Fb2SchmalbandSymbolBlock(
    Fb2SchmalbandFecBlock QuellBlock,
    IReadOnlyList<Fb2SchmalbandSymbolgruppe> Gruppen,
    int GesamtBits,
    int SymbolAnzahl,
    double SendezeitSekunden);
