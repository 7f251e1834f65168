/*
 * Holds an immutable diagnosis result: the source plan, its per-block entries, and summary block
 * counts, byte totals and byte mismatch counts per stage, plus three status flags, two texts and a
 * 16-bit checksum.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Generated equality compares Bloecke by reference unless the list's own type overrides Equals.
/// </summary>
public sealed record Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan(
    Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock> Bloecke,
    int BlockAnzahl,
    int AuswertbareBloecke,
    int GueltigeFecBloecke,
    int GueltigeNutzdatenBloecke,
    int InterleaverBytes,
    int FecEingangBytes,
    int NutzdatenBytes,
    int InterleaverByteAbweichungen,
    int CodierteByteAbweichungen,
    int FecEingangByteAbweichungen,
    int ParitaetsByteAbweichungen,
    int NutzdatenByteAbweichungen,
    bool IstAuswertbar,
    bool IstFreigegeben,
    bool IstGueltig,
    string Meldung,
    string NaechsteAktion,
    ushort PlanPruefsumme);
