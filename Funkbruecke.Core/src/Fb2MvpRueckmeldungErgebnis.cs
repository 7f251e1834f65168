namespace Funkbruecke.Core.Kern;

/// <summary>
/// Sicheres, trennendes Ergebnis des funktionalen MVP-QRV-Punktes.
/// </summary>
public sealed record Fb2MvpRueckmeldungErgebnis(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    bool DarfRueckmeldungVormerken,
    bool AutomatischeAntwortBleibtGesperrt,
    Fb2Rahmen? VorschauRahmen,
    string VorschauRahmenText,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);
