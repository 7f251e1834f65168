/*
 * Holds one block's window data as an immutable positional record compared by value, including a
 * reference back to its source window and a checksum field.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandAudioRxSymbolfenster(
    Fb2SchmalbandAudioRxFenster QuellFenster,
    int BlockIndex,
    int RohStartSample,
    int KorrigierterStartSample,
    int StartKorrekturSamples,
    int SampleAnzahl,
    int SymbolAnzahl,
    int GlobalerSymbolStartIndex,
    double RestFrequenzAbweichungHz,
    double PhasenKorrekturGrad,
    double TaktKorrekturSamples,
    int QualitaetProzent,
    bool IstGueltig,
    ushort SymbolfensterPruefsumme);
