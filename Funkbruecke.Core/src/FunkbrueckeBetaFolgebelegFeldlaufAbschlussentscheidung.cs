/*
 * Declares two immutable positional records: a single check row, and a result that bundles three
 * flags, two counts, text fields and a read-only list of those rows.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern
{
    public sealed record FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt(
        int Nummer,
        string Bereich,
        string Status,
        string Befund,
        string Pflicht,
        string NaechsteAktion);

    /// <summary>
    /// Pruefpunkte and BlockierendePunkte are stored as given and are not derived from Punkte.
    /// </summary>
    public sealed record FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung(
        string Status,
        bool FeldlaufAbgeschlossen,
        bool WiederholungNoetig,
        bool DoppelversandGesperrt,
        int Pruefpunkte,
        int BlockierendePunkte,
        string Abschlusslage,
        string Kurzfassung,
        string NaechsteAktion,
        IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidungPunkt> Punkte);
}
