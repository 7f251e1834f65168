namespace Funkbruecke.Core.Kern;

/// <summary>
/// Eine Symbolgruppe gleicher Modulation innerhalb eines Symbolblocks; die Symbolwerte werden mit
/// ihrer CRC-16 mitgeführt.
/// </summary>
public sealed record Fb2SchmalbandSymbolgruppe(
    Fb2SchmalbandSymbolModulation Modulation,
    string Kurzname,
    string Rolle,
    int StartBit,
    int BitAnzahl,
    int BitsProSymbol,
    int SymbolAnzahl,
    byte[] Symbolwerte,
    ushort SymbolPruefsumme);
