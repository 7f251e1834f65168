/*
 * Holds one mesh error report as an immutable record with positional fields.
 */
namespace Funkbruecke.Core.Kern;

public sealed record MeshFehlerNutzlast(
    string OriginalPaketId,
    string UrsprungRufzeichen,
    string ZielRufzeichen,
    string MelderRufzeichen,
    string FehlerCode,
    long FehlerUnix,
    string Pfad,
    string Meldung);
