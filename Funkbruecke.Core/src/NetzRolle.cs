/*
 * Roles a station can take in the network: lead station, participant, relay or observer.
 */
namespace Funkbruecke.Core.Kern;

public enum NetzRolle
{
    Leitstation,
    Teilnehmer,
    Weiterleiter,
    Beobachter,
}
