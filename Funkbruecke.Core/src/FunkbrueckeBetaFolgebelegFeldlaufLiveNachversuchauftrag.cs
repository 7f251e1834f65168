/*
 * Positional record summarising a batch of items: status text, two decision flags, three counts,
 * an optional case number, identifiers and the item list.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The counts are stored separately from Punkte, and nothing here keeps them consistent with the
/// list.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag(
    string Status,
    bool NachversuchNoetig,
    bool FeldlaufAbschliessbar,
    int AnzahlPunkte,
    int OffenePunkte,
    int BlockierendePunkte,
    int? MehrstationsFallNummer,
    string ZielMehrstationsfall,
    string PaketId,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt> Punkte);
