namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein Symbolsegment des Basisband-Vorplans für Schmalband-Funk2.
/// </summary>
public sealed record Fb2SchmalbandBasisbandSegment(
    Fb2SchmalbandPhasenpunkt QuellPunkt,
    int GlobalerSymbolIndex,
    int StartSample,
    int SampleAnzahl,
    double StartzeitSekunden,
    double DauerSekunden,
    string Pulsform,
    double RollOff,
    double StartAmplitude,
    double ZielAmplitude,
    ushort SegmentPruefsumme);

/// <summary>
/// Ein Block des Basisband-Vorplans mit seinen Symbolsegmenten.
/// </summary>
public sealed record Fb2SchmalbandBasisbandBlock(
    Fb2SchmalbandPhasenBlock QuellBlock,
    IReadOnlyList<Fb2SchmalbandBasisbandSegment> Segmente,
    int StartSample,
    int SampleAnzahl,
    double DauerSekunden,
    ushort BlockPruefsumme);

/// <summary>
/// Plan für die gesamte Sendesequenz.
/// </summary>
public sealed record Fb2SchmalbandBasisbandPlan(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandBasisbandBlock> Bloecke,
    int AbtastrateHz,
    int SamplesProSymbol,
    int GesamtSamples,
    double DauerSekunden,
    string Pulsform,
    double RollOff);
