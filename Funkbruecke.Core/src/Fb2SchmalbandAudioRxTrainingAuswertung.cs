/*
 * Bundles one sync hit's evaluation as an immutable record with per-window results, averaged
 * corrections, quality, validity, a message and a checksum.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares the window list by reference, not element by element.
/// </summary>
public sealed record Fb2SchmalbandAudioRxTrainingAuswertung(
    Fb2SchmalbandAudioRxSyncTreffer QuellTreffer,
    IReadOnlyList<Fb2SchmalbandAudioRxTrainingFensterAuswertung> Fenster,
    int FrequenzSuchbereichHz,
    int ZielRestabweichungHz,
    double MittlereFrequenzAbweichungHz,
    double MaximaleRestFrequenzAbweichungHz,
    double MittlerePhasenKorrekturGrad,
    double MittlereTaktKorrekturSamples,
    int QualitaetProzent,
    bool IstGueltig,
    string Meldung,
    ushort AuswertungPruefsumme);
