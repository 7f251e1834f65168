/*
 * Immutable record holding delivered, failed and open chunk counts, a percent value and index
 * lists; nothing ties the counts, lists or percent together.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record MeshDateiTransferUebersicht(
    string DateiId,
    string Dateiname,
    int ZugestellteChunks,
    int GescheiterteChunks,
    int OffeneChunks,
    int ChunkAnzahl,
    int FortschrittProzent,
    IReadOnlyList<int> OffeneChunkIndizes,
    IReadOnlyList<int> GescheiterteChunkIndizes,
    string Status,
    string Meldung);
