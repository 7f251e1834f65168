/*
 * Holds one immutable record grouping a source plan, its blocks, a byte array, counts and flags.
 */
using System.Security.Cryptography;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Equality compares Nutzdaten by array reference, not by its contents.
/// </summary>
public sealed record Fb2SchmalbandAudioRxNutzdatenPlan(
    Fb2SchmalbandAudioRxDatenPlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxNutzdatenBlock> Bloecke,
    byte[] Nutzdaten,
    int NutzdatenBytes,
    int GueltigeBloecke,
    int FehlerhafteBytes,
    bool NutzdatenfolgeGueltig,
    bool IstGueltig,
    string Meldung,
    ushort PlanPruefsumme);
