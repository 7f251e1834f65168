/*
 * Two immutable records: a preparation summary with status, a multi-station flag, two counts, a
 * summary and a next action, which holds a read-only list of the per-point records declared below.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung(
    string Status,
    bool HatMehrstationsziel,
    int Vorbereitungen,
    int MehrstationsVorbereitungen,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt> Punkte);

/// <summary>
/// MehrstationsFallNummer is nullable, so a point need not name a multi-station case number.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt(
    int Nummer,
    string Abschnitt,
    string Status,
    int? MehrstationsFallNummer,
    string ZielMehrstationsfall,
    string ZielEingabefeld,
    string VorbereiteterText,
    string Nachweisquelle,
    string NaechsteAktion);
