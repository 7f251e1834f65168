/*
 * Immutable record for one round-trip stage: names, element count, validity, message, checksum.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandRundlaufStufe(
    string Kurzname,
    string AnzeigeName,
    int Elemente,
    bool IstGueltig,
    string Meldung,
    ushort StufenPruefsumme
);
