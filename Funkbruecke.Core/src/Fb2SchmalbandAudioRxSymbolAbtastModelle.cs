namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt den Abtastplan für exakt einen rekonstruierten Schmalband-Symbolzeitfall.
///
/// Der Plan macht nachvollziehbar, an welchen Samples die spätere bitweise Interpretation anknüpfen
/// würde, ohne bereits eine IQ-Demodulation, Bitentscheidung, Paketsynchronisation, FEC oder
/// Datenübergabe auszuführen.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSymbolAbtastPlan(
    Fb2SchmalbandAudioRxSymbolfensterPlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxSymbolAbtastpunkt> Punkte,
    int SamplesProSymbol,
    int SymbolAnzahl,
    int SoftbitAnzahl,
    int MittlereQualitaetProzent,
    bool IstGueltig,
    string Meldung,
    ushort PlanPruefsumme
);

/// <summary>
/// Beschreibt genau ein später bitweise bereitstellbares Softbit aus einer geprüften
/// Schmalband-Symbolabtastung.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSoftbit(
    Fb2SchmalbandAudioRxSymbolAbtastpunkt QuellPunkt,
    int BlockIndex,
    int SymbolIndexImFenster,
    int GlobalerSymbolIndex,
    int BitIndexImSymbol,
    int GlobalerSoftbitIndex,
    byte ErwarteterBitwert,
    int ZuverlaessigkeitProzent,
    bool IstGueltig,
    ushort SoftbitPruefsumme
);

/// <summary>
/// Beschreibt die Softbits eines gültigen Schmalband-Symbolfensters im
/// Modulationsformat der rekonstruierten Symbole.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSoftbitGruppe(
    int BlockIndex,
    Fb2SchmalbandSymbolModulation Modulation,
    int StartSoftbitIndex,
    int SoftbitAnzahl,
    int SymbolAnzahl,
    byte[] ErwarteteBits,
    int MittlereZuverlaessigkeitProzent,
    bool IstGueltig,
    ushort GruppenPruefsumme
);
