/*
 * Carries a checklist result as one immutable value: status, flags, point counts, an optional case
 * number, identifiers, summary texts and its points.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The counts are stored as passed, and nothing here checks them against Punkte or against each
/// other.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste(
    string Status,
    bool AllePunkteErledigt,
    bool AbschlussNeuPruefen,
    int AnzahlPunkte,
    int ErledigtePunkte,
    int OffenePunkte,
    int BlockierendePunkte,
    int? MehrstationsFallNummer,
    string ZielMehrstationsfall,
    string PaketId,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakpunkt> Punkte);
