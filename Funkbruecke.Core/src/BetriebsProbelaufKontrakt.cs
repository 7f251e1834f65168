/*
 * Immutable records for a trial run: step definitions, the prerequisite flags checked beforehand,
 * and the resulting assessment with readiness, message and send permission.
 */
namespace Funkbruecke.Core.Kern;

public sealed record BetriebsProbelaufSchrittDefinition(
    string Nummer,
    string Name,
    string Erwartung);

public sealed record BetriebsProbelaufVoraussetzungen(
    bool SendesicherheitOk,
    bool AudioAusgangVorhanden,
    bool CatVerbunden,
    bool EchtePttFreigegeben);

public sealed record BetriebsProbelaufBewertung(
    BetriebsProbelaufBereitschaft Bereitschaft,
    string Meldung,
    bool DarfSenden);
