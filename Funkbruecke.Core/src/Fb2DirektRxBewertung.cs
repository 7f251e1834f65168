namespace Funkbruecke.Core.Kern;

/// <summary>
/// Einordnung eines dekodierten Empfangsrahmens.
/// </summary>
public sealed record Fb2DirektRxBewertung(
    Fb2DirektRxKategorie Kategorie,
    Fb2DirektQsoZustand Zustand,
    bool IstPassendZumQso,
    bool SollAntwortVorbereiten,
    bool SollWiederholungVorbereiten,
    string Status,
    string Detail);
