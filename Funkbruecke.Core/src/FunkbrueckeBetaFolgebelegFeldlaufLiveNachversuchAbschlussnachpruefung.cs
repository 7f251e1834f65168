/*
 * Defines two immutable records: a final-check result holding release flags, counts and texts, and
 * the check points it lists in Punkte.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// MehrstationsFallNummer is nullable, so a result may carry no case number at all.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(
    string Status,
    bool AbschlusslaufFreigegeben,
    bool AbschlusslaufNoetig,
    int AnzahlPunkte,
    int BlockierendePunkte,
    int? MehrstationsFallNummer,
    string ZielMehrstationsfall,
    string PaketId,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlusspruefpunkt> Punkte);

/// <summary>
/// Each point carries its own Blockierend flag; the parent's BlockierendePunkte is a separate
/// stored value, not computed from these.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlusspruefpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Befund,
    string NaechsteAktion,
    bool Blockierend);
