/*
 * Immutable record carrying a payload with its byte count, checksum, readiness flag, note and own
 * checksum.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandRxUebergabe(
    Fb2SchmalbandLoopbackNutzdatenPlan QuellPlan,
    byte[] Nutzdaten,
    int NutzdatenBytes,
    ushort NutzdatenPruefsumme,
    bool IstBereit,
    string Hinweis,
    ushort UebergabePruefsumme);
