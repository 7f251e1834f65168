/*
 * Immutable value-equality record for one numbered target entry with text fields and a blocking
 * flag.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufUebernahmeziel(
    int Nummer,
    string Ziel,
    string Status,
    string Quelle,
    string Uebernahmetext,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend);
