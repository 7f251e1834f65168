/*
 * Positional records with value equality carry field-test state: tasks, a status bundle holding a
 * read-only task list, the next radio work item, and numbered process steps.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Callers that omit the last argument get the category Dokumentation by default.
/// </summary>
public sealed record FunkbrueckeBetaOffeneFeldtestAufgabe(
    string Station,
    string Phase,
    string Pflichtnachweis,
    string Status,
    string Quelle,
    string NaechsteAktion,
    string Prioritaetsbegruendung = "",
    string Kategorie = "Dokumentation");

public sealed record FunkbrueckeBetaOffeneFeldtestdaten(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaOffeneFeldtestAufgabe> Aufgaben);

/// <summary>
/// The multi-station case number defaults to null and the permission to open such a case defaults
/// to false, so callers supply them only when a case applies.
/// </summary>
public sealed record FunkbrueckeBetaNaechsterFunkarbeitspunkt(
    string Status,
    bool StartFreigegeben,
    string Kurzfassung,
    string Station,
    string Phase,
    string Quelle,
    string Pflichtnachweis,
    string NaechsteAktion,
    int? MehrstationsFallNummer = null,
    bool KannMehrstationsfallOeffnen = false,
    string Arbeitsanweisung = "");

public sealed record FunkbrueckeBetaFeldversuchsAblaufSchritt(
    int Nummer,
    string Bereich,
    string Status,
    string Bezug,
    string NaechsteAktion);
