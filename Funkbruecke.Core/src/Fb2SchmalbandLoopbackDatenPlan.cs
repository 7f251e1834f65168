/*
 * Bundles the outcome of planning a loopback data run for one narrowband profile: its blocks, byte
 * counts, validity flag and checksum, in one immutable record.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandLoopbackDatenPlan(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandLoopbackDatenBlock> Bloecke,
    int InterleaverBytes,
    int SystematischeBytes,
    int FehlerhafteBytes,
    int GueltigeBloecke,
    bool IstGueltig,
    ushort PlanPruefsumme);
