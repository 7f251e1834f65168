namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ergebnis einer Modusauswahl.
/// </summary>
/// <param name="Erfolgreich">Erfolg.</param>
/// <param name="Definition">Gewählter Modus.</param>
/// <param name="ErlaubteModi">Erlaubte Modi.</param>
/// <param name="Meldung">Meldung.</param>
public sealed record Fb2MvpModusAuswahlErgebnis(
    bool Erfolgreich,
    Fb2ModusDefinition Definition,
    IReadOnlyList<Fb2ModusDefinition> ErlaubteModi,
    string Meldung);
