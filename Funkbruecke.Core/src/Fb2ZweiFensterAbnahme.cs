namespace Funkbruecke.Core.Kern;

/// <summary>
/// Gesamtabnahme, ob ein Zwei-Fenster-Lauf inhaltlich vollstaendig war, denselben Intent und CorrelationId trug und sauber abgeschlossen hat.
/// </summary>
/// <param name="Status">Gesamtstatus der Zwei-Fenster-Abnahme.</param>
/// <param name="Kurzstatus">Kompakter, stabiler Status der Zweifenster-Vertraeglichkeit.</param>
/// <param name="Detail">Konkreter Befund fuer die technische Abnahme.</param>
/// <param name="NaechsteAktion">Minimalinvasiver Hinweis fuer den naechsten Schritt.</param>
public sealed record Fb2ZweiFensterAbnahme(
    Fb2ZweiFensterAbnahmeStatus Status,
    string Kurzstatus,
    string Detail,
    string NaechsteAktion);
