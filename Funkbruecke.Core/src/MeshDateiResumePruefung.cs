/*
 * Immutable record holding chunk counts, index lists and a resume flag with a message; all values
 * are stored as given, unchecked.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record MeshDateiResumePruefung(
    string DateiId,
    string Dateiname,
    int SendepufferChunks,
    int AusgangskorbChunks,
    int OffeneAusgangskorbChunks,
    int ChunkAnzahl,
    IReadOnlyList<int> FehlendeSendepufferChunkIndizes,
    IReadOnlyList<int> OffeneChunkIndizes,
    bool ResumeMoeglich,
    string Meldung);
