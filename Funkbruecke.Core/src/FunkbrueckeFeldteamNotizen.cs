namespace Funkbruecke.Core.Kern;

/// <summary>Freitextnotizen der Feldgegenstelle fuer Ruecksprache in der Leitstelle.</summary>
public sealed record FunkbrueckeFeldteamNotizen(
    string TeilnehmerBestaetigung,
    string Standort,
    string Antenne,
    string Testfreigabe)
{
}
