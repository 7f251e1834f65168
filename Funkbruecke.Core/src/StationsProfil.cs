/*
 * An immutable value record of the station's text settings and identification flag; Zusatzangaben
 * may be omitted.
 */
namespace Funkbruecke.Core.Kern;

public sealed record StationsProfil(
    string Rufzeichen,
    string OperatorName,
    string Standort,
    string Locator,
    string GeraeteProfil,
    string AudioProfil,
    string AntennenProfil,
    bool AutomatischeKennungAktiv,
    string Zusatzangaben = "");
