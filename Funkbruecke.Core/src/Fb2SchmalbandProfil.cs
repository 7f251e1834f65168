/*
 * Immutable records describe a narrowband profile and an airtime estimate: the first holds
 * bandwidth, rate, framing, FEC and ARQ parameters and derives overhead sums and an SSB fit check,
 * and the second holds bit counts and times.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandProfilDefinition(
    string Kurzname,
    string AnzeigeName,
    string KandidatKurzname,
    int BandbreiteHz,
    int SymbolrateBaud,
    string Modulation,
    int RohbitrateBitProSekunde,
    int NutzrateBitProSekunde,
    int SynchronwortBits,
    int PraeambelBits,
    int PilotBitsJeBlock,
    int KopfBitsJeBlock,
    int PruefsummeBitsJeBlock,
    int FecZaehler,
    int FecNenner,
    int InterleaverTiefeMillisekunden,
    int ArqNutzdatenBytesJeBlock,
    int ArqAckFensterMillisekunden,
    int MaximaleWiederholungen,
    string Synchronisation,
    string Fec,
    string Rolle)
{
    /// <summary>
    /// The bound is inclusive: 2400 Hz passes and 2401 Hz fails.
    /// </summary>
    public bool SsbTauglich => BandbreiteHz <= 2_400;

    /// <summary>
    /// Sync word plus preamble, kept apart from the per-block sum below.
    /// </summary>
    public int StatischerOverheadBits => SynchronwortBits + PraeambelBits;

    /// <summary>
    /// Example: 16 pilot, 8 header and 16 checksum bits give 40.
    /// </summary>
    public int BlockOverheadBits =>
        PilotBitsJeBlock + KopfBitsJeBlock + PruefsummeBitsJeBlock;
}

public sealed record Fb2SchmalbandAirtimeSchaetzung(
    string ProfilKurzname,
    int NutzdatenBytes,
    int ArqBloecke,
    int NutzdatenBits,
    int RahmenOverheadBits,
    int FecEingangBits,
    int FecAusgangBits,
    int GesamtBits,
    double SendezeitSekunden,
    double GesamtzeitMitAckSekunden);
