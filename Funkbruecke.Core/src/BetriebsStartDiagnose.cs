/*
 * Immutable records carrying the inputs of a station start diagnosis, its per-area steps, the
 * overall result and a trial-run release with warning and block counts.
 */
namespace Funkbruecke.Core.Kern;

public sealed record BetriebsStartVoraussetzungen(
    string? ProfilName,
    long? FrequenzHz,
    string? FrequenzBeschreibung,
    bool FrequenzImAmateurfunkbereich,
    bool SendesicherheitOk,
    bool CatVerbunden,
    bool EchtePttFreigegeben,
    bool AudioAusgangVorhanden,
    bool AudioEingangVorhanden,
    bool AudioEingangAktiv,
    bool LiveRxAktiv,
    bool KanalPruefungAktiv,
    bool HorchfensterAktiv,
    bool SendeauftragVorhanden);

public sealed record BetriebsStartSchritt(
    string Bereich,
    BetriebsStartStatus Status,
    string Wert,
    string Empfehlung);

public sealed record BetriebsStartErgebnis(
    BetriebsStartStatus Gesamtstatus,
    string Meldung,
    string NaechsteAktion,
    IReadOnlyList<BetriebsStartSchritt> Schritte)
{
    /// <summary>
    /// Only Sperre forbids the trial run, so a result with warnings or any other status still
    /// allows it.
    /// </summary>
    public bool DarfProbelaufStarten => Gesamtstatus != BetriebsStartStatus.Sperre;
}

/// <summary>
/// Warnungen and Sperren hold counts next to the DarfStarten flag.
/// </summary>
public sealed record BetriebsStartProbelaufFreigabe(
    BetriebsStartStatus Status,
    string Meldung,
    bool DarfStarten,
    int Warnungen,
    int Sperren);
