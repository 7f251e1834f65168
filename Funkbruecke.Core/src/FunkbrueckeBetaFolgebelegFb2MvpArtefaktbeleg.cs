/*
 * Immutable positional record holding one check result: readiness flags, file names, a sample
 * count, three 16-bit checksums, point counts, text lines and the list of individual points.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Pruefpunkte and BlockierendePunkte are plain stored values, and nothing in this record keeps
/// them matched to Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg(
    string Status,
    bool ArtefaktBereit,
    bool JsonArtefaktGeplant,
    bool WavRuecklaufGeplant,
    bool MetadatenVollstaendig,
    bool ProduktiverFb2TxWeiterGesperrt,
    string Ereigniskennung,
    string ArtefaktOrdner,
    string JsonDateiname,
    string WavDateiname,
    string MvpModus,
    int SampleAnzahl,
    ushort EreignisPruefsumme,
    ushort ArtefaktPruefsumme,
    ushort MetadatenPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Artefaktzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpArtefaktbelegPunkt> Punkte);
