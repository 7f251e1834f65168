/*
 * Declares two immutable positional records for a readiness result: one bundles status flags, the
 * expected audio format, level limits, point counts and summary text with a list of point entries;
 * the other describes one numbered point.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace Funkbruecke.Core.Kern
{
    /// <summary>
    /// Record equality compares Punkte by list reference, so equal entries in separate lists still
    /// make two results unequal.
    /// </summary>
    public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad(
        string Status,
        bool AudioAusgabepfadVorbereitet,
        bool AudioAusgabeGesperrt,
        bool PttGesperrt,
        bool ProduktiverFb2TxWeiterGesperrt,
        bool FormatUndPegelGrenzenBelegt,
        bool RueckfallpfadBelegt,
        string MvpModus,
        string AudioAusgang,
        string ErwartetesAudioformat,
        int AbtastrateHz,
        double SpitzenwertGrenze,
        double EffektivwertGrenze,
        int Pruefpunkte,
        int BlockierendePunkte,
        string Kurzfassung,
        string Pfadzeile,
        string NaechsteAktion,
        IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt> Punkte);

    public sealed record FunkbrueckeBetaFolgebelegFb2MvpTestaudioVorbereitungPunkt(
        int Nummer,
        string Bereich,
        string Status,
        string Nachweis,
        string Freigabe,
        string NaechsteAktion);
}
