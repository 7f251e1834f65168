/*
 * Immutable record for one symbol's sample decision, pairing the expected and decided byte with
 * flags and a checksum.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2SchmalbandAudioRxSampleEntscheidung(
    Fb2SchmalbandAudioRxSymbolAbtastpunkt QuellPunkt,
    int AbtastMitteSample,
    double SampleWert,
    int PegelProzent,
    byte ErwarteterSymbolwert,
    byte EntschiedenerSymbolwert,
    bool IstEntscheidbar,
    bool IstReferenzTreffer,
    ushort EntscheidungsPruefsumme);
