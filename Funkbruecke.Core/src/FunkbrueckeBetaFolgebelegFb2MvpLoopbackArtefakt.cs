/*
 * Declares two immutable positional records that only carry data: one bundles flags, identifiers,
 * file names, a 16-bit checksum, counts and a list of entries, and the other holds a single
 * numbered entry made of text fields.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Punkte by reference, so two instances holding equal entries in
/// different lists are not equal; the counts are stored as given and are not derived from Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt(
    string Status,
    bool ArtefaktAblageBereit,
    bool JsonArtefaktVorhanden,
    bool WavArtefaktVorhanden,
    bool WiederLadbar,
    bool PruefsummeGueltig,
    bool ProduktiverFb2TxWeiterGesperrt,
    string ArtefaktKennung,
    string CaptureKennung,
    string JsonDateiname,
    string WavDateiname,
    ushort ArtefaktPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Artefaktzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefaktpunkt> Punkte);

/// <summary>
/// Nothing here checks that Nummer is in range or unique.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlaufpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
