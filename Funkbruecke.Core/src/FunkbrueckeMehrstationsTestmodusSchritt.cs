/*
 * A positional record for one numbered step; the four trailing strings default to empty, so
 * callers may leave them out.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeMehrstationsTestmodusSchritt(
    int Nummer,
    string Phase,
    string Rolle,
    string Anweisung,
    string Erfolgskriterium,
    string Status,
    string NaechsteAktion,
    string Funkziel = "",
    string VorTxPruefung = "",
    string PaketNachweis = "",
    string Fehlerreaktion = "");
