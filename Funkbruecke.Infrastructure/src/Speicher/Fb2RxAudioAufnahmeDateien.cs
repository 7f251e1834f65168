/*
 * Declares two immutable positional records that only carry values, with no logic beyond the value
 * equality and copying C# records provide.
 */
using System.Buffers.Binary;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Equality compares all six members, so instances differing only in the ushort are unequal.
/// </summary>
public sealed record Fb2RxAudioAufnahmeDateien(
    string AudioAufnahmeId,
    string WavPfad,
    int SampleAnzahl,
    int AbtastrateHz,
    double DauerSekunden,
    ushort AufzeichnungPruefsumme);

/// <summary>
/// Its fourteen constructor values bind by position, so reordering members breaks positional
/// callers.
/// </summary>
public sealed record Fb2RxAudioAufnahmePruefung(
    string AudioAufnahmePfad,
    bool IstWavDatei,
    bool IstVorhanden,
    bool IstGueltig,
    bool KannErneutAusgewertetWerden,
    int SampleAnzahl,
    int AbtastrateHz,
    short Kanaele,
    short BitsProSample,
    double DauerSekunden,
    double Spitzenwert,
    double Effektivwert,
    ushort SamplePruefsumme,
    string Meldung);
