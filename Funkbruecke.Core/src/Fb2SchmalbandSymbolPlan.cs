namespace Funkbruecke.Core.Kern;

/// <summary>
/// DBPSK/QPSK-Symbolplan für die gesamte Sendesequenz; Summen und Sendezeit werden beim Erzeugen
/// aus den Blöcken gebildet.
/// </summary>
public sealed record Fb2SchmalbandSymbolPlan(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandSymbolBlock> Bloecke,
    int GesamtBits,
    int SymbolAnzahl,
    int SymbolrateBaud,
    double SendezeitSekunden);
