namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ergebnis des SB-R-FEC-Laborcodes: alle Fehlerschutzblöcke einer Sendesequenz mit ihren Bitsummen.
/// </summary>
public sealed record Fb2SchmalbandFecErgebnis(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandFecBlock> Bloecke,
    int EingangBits,
    int CodierteBits,
    int InterleaverBits,
    int InterleaverTiefeMillisekunden);
