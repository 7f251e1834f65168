namespace Funkbruecke.Core.Kern;

/// <summary>Freitextnotizen des Leitstellenteams waehrend des Feldtests.</summary>
public sealed record FunkbrueckeFeldtestNotizen(
    string Beobachtung,
    string Ursache,
    string Massnahme,
    string Ergebnis,
    string BeteiligteStationen)
{
}
