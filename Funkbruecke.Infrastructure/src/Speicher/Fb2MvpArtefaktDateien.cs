/*
 * Holds the paths, sample count, sample rate, duration and four checksums of one event's JSON and
 * WAV artifact.
 */
namespace Funkbruecke.Infrastructure.Speicher;

public sealed record Fb2MvpArtefaktDateien(
    string Ereigniskennung,
    string JsonPfad,
    string WavPfad,
    int SampleAnzahl,
    int AbtastrateHz,
    double DauerSekunden,
    ushort JsonPruefsumme,
    ushort WavSamplePruefsumme,
    ushort ArtefaktPruefsumme,
    ushort MetadatenPruefsumme);
