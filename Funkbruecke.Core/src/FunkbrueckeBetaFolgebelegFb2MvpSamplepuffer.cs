/*
 * Immutable record that bundles a sample buffer's readiness flags, its sampling and tone settings,
 * its peak and RMS levels, a 16-bit checksum and its check points.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Punkte by reference, so equal list contents alone do not make two
/// instances equal.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer(
    string Status,
    bool SamplepufferBereit,
    bool RxRuecklaufdiagnoseBereit,
    bool ProduktiverFb2TxWeiterGesperrt,
    string MvpModus,
    int AbtastrateHz,
    int SampleAnzahl,
    int SamplesProSymbol,
    int Symbolfenster,
    int StartfrequenzHz,
    int TonabstandHz,
    double Spitzenwert,
    double Effektivwert,
    ushort PufferPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Pufferzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpSamplepufferPunkt> Punkte);
