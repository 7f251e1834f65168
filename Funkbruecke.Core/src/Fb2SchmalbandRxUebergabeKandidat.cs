/*
 * Immutable record for one receive handover candidate: path names, sequence number, payload size
 * and checksum, readiness, release and selection flags, hint and its own checksum.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandRxUebergabeKandidat(
    string PfadKurzname,
    string AnzeigeName,
    ushort Sequenznummer,
    int NutzdatenBytes,
    ushort NutzdatenPruefsumme,
    bool IstTechnischBereit,
    bool IstFreigegeben,
    bool IstAusgewaehlt,
    string Hinweis,
    ushort KandidatPruefsumme
);
