/*
 * Readiness result for an operating trial run: ready, simulation or locked.
 */
namespace Funkbruecke.Core.Kern;

public enum BetriebsProbelaufBereitschaft
{
    Bereit,
    Simulation,
    Gesperrt,
}
