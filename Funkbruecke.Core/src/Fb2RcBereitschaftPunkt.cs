namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein Punkt der Bereitschaftsaufstellung. Ihm wird nie Audioanteil oder
/// Sendeentscheidung zugesprochen; er beschreibt den belegbaren Zustand.
/// </summary>
public sealed record Fb2RcBereitschaftPunkt(
    int Nummer,
    string Bereich,
    bool Erfuellt,
    string Nachweis,
    string NaechsteAktion);
