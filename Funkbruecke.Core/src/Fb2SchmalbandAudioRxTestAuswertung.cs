namespace Funkbruecke.Core.Kern;

/// <summary>
/// Vereinigt Testaufzeichnung und Schmalband-Schattenkette zu einer Auswertung.
/// </summary>
public sealed record Fb2SchmalbandAudioRxTestAuswertung(
    Fb2SchmalbandAudioRxTestAufzeichnung Aufzeichnung,
    Fb2SchmalbandAudioRxSchattenKette SchattenKette,
    int ErwarteteRahmenSamples,
    int ToleranzSamples,
    int SampleAbweichung,
    double DauerAbweichungMillisekunden,
    bool AbtastratePassend,
    bool LaengePassend,
    bool PegelPlausibel,
    bool SchattenKetteVollstaendig,
    bool IstAuswertbar,
    bool IstFreigegeben,
    bool IstGueltig,
    string Meldung,
    string NaechsteAktion,
    ushort AuswertungPruefsumme);
