/*
 * Lists the send states of an ARQ transfer, each with a fixed integer value.
 */
namespace Funkbruecke.Core.Kern;

public enum ArqSendeStatus : int
{
    Wartet = 0,
    Wiederholt = 1,
    Bestaetigt = 2,
    Nack = 3,
    Fehlgeschlagen = 4,
}
