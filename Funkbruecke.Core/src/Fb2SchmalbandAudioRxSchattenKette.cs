namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zeigt, wie weit eine Kandidatenquelle die Kette
/// Synchronwort, Training, Symbol, Abtastung, Startsymbol und Nutzdaten hat
/// beziehungsweise welche Stufe noch fehlt.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSchattenKette(
    Fb2SchmalbandAudioRxKandidatenQuelle AudioRxKandidatenQuelle,
    Fb2SchmalbandAudioRxNutzdatenPlan QuellNutzdatenPlan,
    int SynchronwortBisSample,
    int TrainingBisSample,
    int SymbolfensterBisSample,
    int AbtastungBisSample,
    bool SynchronwortBereit,
    bool TrainingBereit,
    bool SymbolfensterBereit,
    bool DemapperBereit,
    bool DatenRuecklaufBereit,
    bool NutzdatenRuecklaufBereit,
    int BereiteStufen,
    int StufenAnzahl,
    int FehlendeSamples,
    int FortschrittProzent,
    string NaechsteAktion,
    bool IstGueltig,
    string Meldung,
    ushort KettenPruefsumme);
