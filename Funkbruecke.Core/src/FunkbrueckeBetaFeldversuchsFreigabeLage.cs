/*
 * Immutable record that holds a status string, a flag for whether a multi-station trial is ready,
 * and several descriptive texts.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchsFreigabeLage(
    string Status,
    bool BereitFuerEchtenMehrstationsversuch,
    string Kurzfassung,
    string LetzterOffenerPunkt,
    string NaechsterHandgriff,
    string BenoetigterNachweis,
    string Freigabetext);
