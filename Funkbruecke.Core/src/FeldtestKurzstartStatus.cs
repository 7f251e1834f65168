/*
 * States of a short field-test start: open, ready, warning, block and done.
 */
namespace Funkbruecke.Core.Kern;

public enum FeldtestKurzstartStatus
{
    Offen,
    Bereit,
    Warnung,
    Sperre,
    Erledigt,
}
