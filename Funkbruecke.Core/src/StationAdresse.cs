/*
 * Holds a station address that pairs an ID with a check phrase.
 */
namespace Funkbruecke.Core.Kern;

public sealed record StationAdresse(string StationId, string Checkphrase)
{
}
