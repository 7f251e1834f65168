/*
 * Two immutable records with value equality: a named text macro and one logbook contact, whose
 * frequency is in hertz.
 */
namespace Funkbruecke.Core.Kern;

public sealed record MakroVorlage(string Name, string Beschreibung, string Text);

public sealed record LogbuchEintrag(
    DateTimeOffset Zeitpunkt,
    string EigenesRufzeichen,
    string Gegenstation,
    long FrequenzHz,
    string Betriebsart,
    string Rapport,
    string Bemerkung);
