namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zusammenfassung aus Sender-Status, Empfänger-Dekodierung, Containeraufbau,
/// Rückkanalatlas und Funktionsmatrix. Dies ist eine Bewertung, kein Freigabeschein.
/// </summary>
public sealed record Fb2LauffaehigkeitsBewertung(
    bool IstLauffaehigFuerPraxisprobe,
    int ErfuelltePunkte,
    int GesamtPunkte,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2Funktionsmatrix Funktionsmatrix,
    IReadOnlyList<Fb2LauffaehigkeitsPunkt> Punkte);
