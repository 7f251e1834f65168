/*
 * Immutable record summarising a list of sample decisions with counts, mean level, status flags,
 * messages and a checksum.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Equality compares Entscheidungen by list reference, so plans with equal elements in different
/// lists differ.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSampleEntscheidungsPlan(
    Fb2SchmalbandAudioRxTestAuswertung QuellAuswertung,
    IReadOnlyList<Fb2SchmalbandAudioRxSampleEntscheidung> Entscheidungen,
    int SymbolAnzahl,
    int EntscheidbareSymbole,
    int ReferenzTreffer,
    int Abweichungen,
    int MittlererPegelProzent,
    bool IstAuswertbar,
    bool IstFreigegeben,
    bool IstGueltig,
    string Meldung,
    string NaechsteAktion,
    ushort PlanPruefsumme);
