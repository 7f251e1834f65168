/*
 * Holds the outcome of writing a transmission job: identifier, JSON and WAV paths, mode, sequence,
 * sample figures and three checksums.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record Fb2MvpSendeauftragDateien(
    string Auftragskennung,
    string JsonPfad,
    string WavPfad,
    Fb2UebertragungsModus Modus,
    ushort Sequenznummer,
    int SampleAnzahl,
    int AbtastrateHz,
    double DauerSekunden,
    ushort RahmenPruefsumme,
    ushort WavSamplePruefsumme,
    ushort JsonPruefsumme);
