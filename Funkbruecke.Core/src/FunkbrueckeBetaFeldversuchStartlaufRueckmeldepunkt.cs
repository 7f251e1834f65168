/*
 * Immutable record for one numbered point with a field name, a status, several text fields and a
 * Blockierend flag.
 */
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufRueckmeldepunkt(
    int Nummer,
    string Feld,
    string Status,
    string Erwartung,
    string Rueckmeldung,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend);
