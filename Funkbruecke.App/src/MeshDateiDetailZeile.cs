namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Sichtbarer Sender- oder Empfängerchunk.
/// </summary>
public sealed record MeshDateiDetailZeile(
    string DateiId,
    string Dateiname,
    string Typ,
    string Chunk,
    string PaketId,
    string Status,
    string NaechsterHop,
    string Aktion,
    string ChunkAuswahl,
    string Meldung);
