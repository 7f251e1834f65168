using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ergebnis der Demapperung aus Symbolabtastungen.
/// </summary>
public sealed record Fb2SchmalbandAudioRxDemapperPlan(
    Fb2SchmalbandAudioRxSymbolAbtastPlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxSoftbit> Softbits,
    IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> Gruppen,
    int SymbolAnzahl,
    int SoftbitAnzahl,
    int GueltigeSoftbits,
    int MittlereZuverlaessigkeitProzent,
    bool IstGueltig,
    string Meldung,
    ushort PlanPruefsumme);

/// <summary>
/// Rekonstruierter Empfangsdatenblock mit Interleaver-, Codierungs- und
/// Rücklaufprüfsummen.
/// </summary>
public sealed record Fb2SchmalbandAudioRxDatenBlock(
    Fb2SchmalbandSymbolBlock QuellBlock,
    IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> QuellGruppen,
    byte[] InterleaverBytes,
    byte[] CodierteBytes,
    byte[] SystematischeBytes,
    byte[] ParitaetsBytes,
    int InterleaverBits,
    int SoftbitFehler,
    int InterleaverByteFehler,
    int CodierteByteFehler,
    int SystematischeByteFehler,
    int ParitaetsByteFehler,
    bool SoftbitsGueltig,
    bool InterleaverGueltig,
    bool CodierungGueltig,
    bool FecEingangGueltig,
    bool IstGueltig,
    ushort InterleaverPruefsumme,
    ushort CodiertePruefsumme,
    ushort RuecklaufPruefsumme);
