/*
 * Two immutable positional records hold receive-side results: a plan with its source plan, data
 * blocks and summary counts, and a per-block result with flags and checksums.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Bloecke by reference, so equal block contents in different lists make
/// the plans unequal.
/// </summary>
public sealed record Fb2SchmalbandAudioRxDatenPlan(
    Fb2SchmalbandAudioRxDemapperPlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxDatenBlock> Bloecke,
    int InterleaverBytes,
    int SystematischeBytes,
    int SoftbitFehler,
    int FehlerhafteBytes,
    int GueltigeBloecke,
    bool IstGueltig,
    string Meldung,
    ushort PlanPruefsumme);

/// <summary>
/// The constructor runs no checks, so flags and checksums are stored as passed.
/// </summary>
public sealed record Fb2SchmalbandAudioRxNutzdatenBlock(
    Fb2SchmalbandAudioRxDatenBlock QuellBlock,
    Fb2SchmalbandBlock RueckgewonnenerBlock,
    string Fehler,
    int BlockIndex,
    int BlockAnzahl,
    int NutzdatenBytes,
    int NutzdatenByteFehler,
    bool KopfGueltig,
    bool NutzdatenGueltig,
    bool FecEingangGueltig,
    bool IstGueltig,
    ushort KopfPruefsumme,
    ushort NutzdatenPruefsumme,
    ushort RueckgewinnungPruefsumme);
