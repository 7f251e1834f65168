namespace Funkbruecke.Core.Kern;

/// <summary>
/// Fixiert, woher ein Wert fuer die spaetere Schattenkette stammt.
/// </summary>
public sealed record Fb2SchmalbandAudioRxKandidatenQuelle(
    string Quelle,
    int EingangSamples,
    int AbtastrateHz,
    double DauerSekunden,
    bool EingangAktiv,
    bool IstBereit,
    string Hinweis,
    ushort QuellePruefsumme);
