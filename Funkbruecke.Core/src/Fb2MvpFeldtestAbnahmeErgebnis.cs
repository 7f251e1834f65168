/*
 * Immutable positional record bundling three texts, two flags and a read-only list of points.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Punkte by the list's own Equals, not element by element.
/// </summary>
public sealed record Fb2MvpFeldtestAbnahmeErgebnis(
    string Ampel,
    string Kurzfassung,
    string NaechsteAktion,
    bool AbnahmeBereit,
    bool QsoProtokollPflichtErfuellt,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);
