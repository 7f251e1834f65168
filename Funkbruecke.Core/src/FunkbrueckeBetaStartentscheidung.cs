/*
 * Immutable records that hold a beta start decision: overall status, release text and a
 * field-trial flag, plus a list of check points, each with area, status, finding, expectation and
 * next action.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The last six text fields default to empty strings, so callers may leave them out.
/// </summary>
public sealed record FunkbrueckeBetaStartentscheidung(
    string Status,
    string Freigabe,
    bool FeldversuchFreigegeben,
    string Kurzfassung,
    string Entscheidung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaStartentscheidungsPunkt> Pruefpunkte,
    string WichtigsterOffenerBeleg = "",
    string FreigabeBegruendung = "",
    string NaechsterHandgriff = "",
    string BenoetigterNachweis = "",
    string TechnischeStartfreigabe = "",
    string TechnikVorstartProbelauf = "");

public sealed record FunkbrueckeBetaStartentscheidungsPunkt(
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion);
