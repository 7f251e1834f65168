namespace Funkbruecke.Core.Kern;

/// <summary>
/// Eine Schmalband-Testaufzeichnung mit Abtastrate, Länge, Pegel und Signatur.
/// </summary>
public sealed record Fb2SchmalbandAudioRxTestAufzeichnung(
    string Quelle,
    IReadOnlyList<double> Samples,
    int SampleAnzahl,
    int AbtastrateHz,
    double DauerSekunden,
    double Spitzenwert,
    double Effektivwert,
    double Gleichanteil,
    int Vorzeichenwechsel,
    bool EingangAktiv,
    bool SignalVorhanden,
    bool IstBereit,
    string Hinweis,
    ushort SampleSignaturPruefsumme,
    ushort AufzeichnungPruefsumme);
