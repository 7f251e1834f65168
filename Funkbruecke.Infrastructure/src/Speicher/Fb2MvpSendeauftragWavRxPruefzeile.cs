/*
 * Four-string record row: Pruefpunkt, Erwartet, Gelesen and Bewertung, compared by value.
 */
using System.Text.Json;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record Fb2MvpSendeauftragWavRxPruefzeile(
    string Pruefpunkt,
    string Erwartet,
    string Gelesen,
    string Bewertung);
