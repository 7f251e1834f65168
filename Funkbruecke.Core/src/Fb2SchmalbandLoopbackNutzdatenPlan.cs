/*
 * Immutable record holding one loopback payload plan: profile, sequence number, blocks, payload
 * bytes with size, block and error counts, validity flags and checksum.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandLoopbackNutzdatenPlan(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandLoopbackNutzdatenBlock> Bloecke,
    byte[] Nutzdaten,
    int NutzdatenBytes,
    int GueltigeBloecke,
    int FehlerhafteBytes,
    bool NutzdatenfolgeGueltig,
    bool IstGueltig,
    ushort PlanPruefsumme
);
