/*
 * Immutable record bundling a status, two readiness flags, three point counts, an optional case
 * number, text fields and the list of points.
 */
namespace Funkbruecke.Core.Kern
{
    using System.Collections.Generic;

    /// <summary>
    /// Record equality compares Pruefpunkte by list reference, not item by item, so equal contents
    /// in separate lists give unequal records.
    /// </summary>
    public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung(
        string Status,
        bool Speicherbereit,
        bool KannDirektSpeichern,
        int AnzahlPunkte,
        int OffenePunkte,
        int BlockierendePunkte,
        int? MehrstationsFallNummer,
        string ZielMehrstationsfall,
        string PaketId,
        string Kurzfassung,
        string NaechsteAktion,
        IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefpunkt> Pruefpunkte);
}
