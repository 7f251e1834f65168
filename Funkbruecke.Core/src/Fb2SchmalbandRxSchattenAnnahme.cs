namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ergebnis des RX-Schattenvergleichs zwischen dem AudioRX-Rahmen und der
/// aktiven Annahme.
/// </summary>
public sealed record Fb2SchmalbandRxSchattenAnnahme(
    Fb2SchmalbandRxUebergabeAuswahl QuellAuswahl,
    Fb2SchmalbandRxLaborAnnahme AktiveAnnahme,
    Fb2SchmalbandAudioRxKandidatenQuelle AudioRxKandidatenQuelle,
    Fb2SchmalbandAudioRxSchattenKette AudioRxSchattenKette,
    bool EingangspufferQuelleBereit,
    Fb2Rahmen? AudioRxRahmen,
    string AudioRxRahmenText,
    string AudioRxQuelle,
    int AudioRxNutzdatenBytes,
    bool AudioRxIstFb2Rahmen,
    bool AudioRxIstGueltig,
    bool NutzdatenGleich,
    bool AnnahmeGleich,
    bool IstGueltig,
    string Meldung,
    ushort SchattenPruefsumme)
{
}

/// <summary>
/// Laborannahme eines empfangenen Rahmens mit Quelle, Gültigkeit und Prüfsumme.
/// </summary>
public sealed record Fb2SchmalbandRxLaborAnnahme(
    Fb2SchmalbandRxUebergabe QuellUebergabe,
    Fb2Rahmen Rahmen,
    string RahmenText,
    string Quelle,
    bool IstFb2Rahmen,
    bool IstGueltig,
    string Meldung,
    ushort AnnahmePruefsumme)
{
}
