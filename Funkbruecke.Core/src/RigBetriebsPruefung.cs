/*
 * Immutable records for a rig check: the raw readings, one graded entry per checked area, and the
 * overall result whose status alone decides whether sending is allowed.
 */
namespace Funkbruecke.Core.Kern;

public sealed record RigBetriebsPruefungMesswerte(
    bool CatVerbunden,
    bool CatStatusGelesen,
    string CatSchnittstelle,
    long? FrequenzHz,
    string FrequenzBeschreibung,
    bool FrequenzImAmateurfunkbereich,
    string Betriebsart,
    bool DataUsbAktiv,
    int SendeleistungWatt,
    int MaximaleProfilLeistungWatt,
    bool SendesicherheitOk,
    bool EchtePttFreigegeben,
    bool PttAktiv,
    int? Smeter,
    double? Swr,
    string TunerStatus);

public sealed record RigBetriebsPruefungEintrag(
    string Bereich,
    RigBetriebsStatus Status,
    string Wert,
    string Empfehlung);

public sealed record RigBetriebsPruefungErgebnis(
    RigBetriebsStatus Gesamtstatus,
    string Meldung,
    string NaechsteAktion,
    IReadOnlyList<RigBetriebsPruefungEintrag> Eintraege)
{
    /// <summary>
    /// Every status other than Sperre allows sending, so a RigBetriebsStatus value added later
    /// allows sending unless this comparison is changed.
    /// </summary>
    public bool DarfSenden => Gesamtstatus != RigBetriebsStatus.Sperre;
}
