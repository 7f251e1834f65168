/*
 * Three-level verdict for starting operation: ok, warning or block.
 */
namespace Funkbruecke.Core.Kern;

public enum BetriebsStartStatus
{
    Ok,
    Warnung,
    Sperre,
}
