namespace Funkbruecke.Core.Kern;

/// <summary>
/// Unveraenderlicher Vertrag fuer die Bewertung einer End-zu-End-DIREKT-Runde.
/// Er beschreibt keine neue Transportschicht und darf keine Schluesselung
/// ersetzen.
/// </summary>
public sealed record Fb2DirektMvpAbschlussBewertung(
    bool IstAbgeschlossen,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2DirektMvpAbschlussPunkt> Punkte);
