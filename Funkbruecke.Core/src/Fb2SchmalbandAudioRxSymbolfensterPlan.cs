namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt die deterministische Folge starrer Symbolfenster fuer die Gesamtansicht im Kern.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSymbolfensterPlan(
    Fb2SchmalbandAudioRxTrainingAuswertung QuellAuswertung,
    IReadOnlyList<Fb2SchmalbandAudioRxSymbolfenster> Fenster,
    int SamplesProSymbol,
    int SymbolAnzahl,
    double MittlereStartKorrekturSamples,
    double MittlereRestFrequenzAbweichungHz,
    double MittlerePhasenKorrekturGrad,
    int QualitaetProzent,
    bool IstGueltig,
    string Meldung,
    ushort PlanPruefsumme);

/// <summary>
/// Beschreibt eine temporale Symbol-Abtastmarke innerhalb eines Symbolfensters.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSymbolAbtastpunkt(
    Fb2SchmalbandAudioRxSymbolfenster QuellFenster,
    int BlockIndex,
    int SymbolIndexImFenster,
    int GlobalerSymbolIndex,
    int AbtastStartSample,
    int AbtastMitteSample,
    int AbtastEndeSample,
    Fb2SchmalbandSymbolModulation ErwarteteModulation,
    byte ErwarteterSymbolwert,
    int SoftbitAnzahl,
    int QualitaetProzent,
    bool IstGueltig,
    ushort AbtastpunktPruefsumme);
