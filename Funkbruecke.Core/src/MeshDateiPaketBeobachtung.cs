/*
 * Immutable positional record holding one chunk's ids, filename, position, target, status and
 * message.
 */
namespace Funkbruecke.Core.Kern;

public sealed record MeshDateiPaketBeobachtung(
    string PaketId,
    string DateiId,
    string Dateiname,
    int ChunkIndex,
    int ChunkAnzahl,
    string ZielRufzeichen,
    string Status,
    string Meldung);
